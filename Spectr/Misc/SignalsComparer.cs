using System.Collections.Generic;

namespace Spectr.Misc
{
    /// <summary>
    /// Orders signal file names naturally, like FolderComparer: "hit2.wav" comes before
    /// "hit10.wav".
    /// </summary>
    public class SignalsComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return FolderComparer.NaturalCompare(x, y);
        }
    }
}
