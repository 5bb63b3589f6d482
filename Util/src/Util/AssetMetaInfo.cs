namespace Util
{
    public class AssetMetaInfo
    {
    }
}
