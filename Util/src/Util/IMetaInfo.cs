/*
 * Metadata holding a version MD5 string that is written to and read from an IStream, and manifests
 * that add an AssetMetaInfo list.
 */
using System.Collections.Generic;
namespace Util
{
    public interface IMetaInfo
    {
        string versionMD5 { get; }
        void Write(IStream os);

        void Read(IStream os);
    }

    public interface IMetaManifest : IMetaInfo
    {
        List<AssetMetaInfo> hashs { get; }
    }
}
