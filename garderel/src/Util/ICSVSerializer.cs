/*
 * Contract for writing an object as CSV text and filling it back from parsed rows of cells.
 */
using System.Collections.Generic;
using System.IO;

namespace Util
{
    public interface ICSVSerializer
	{
        void Marsh(TextWriter os);
        void UnMarsh(List<List<string>> lines, int headerline);
	}
}
