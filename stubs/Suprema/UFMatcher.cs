// Stand-in for Suprema's UniFinger SDK (not to be had here): identifies a template among stored ones.
// Its rule in place of Suprema's own matching: a stored template matches when its bytes equal the probe's.
using System.Diagnostics;
using System.Linq;

namespace Suprema
{
    public class UFMatcher
    {
        public UFM_STATUS IdentifyMT(byte[] template, int templateSize, byte[][] templateArray, int[] templateSizeArray,
            int templateNum, int timeout, out int matchIndex)
        {
            matchIndex = -1;
            if (template == null || templateSize < 1 || templateSize > template.Length)
                return UFM_STATUS.UFM_ERR_INVALID_PARAM;

            Stopwatch watch = Stopwatch.StartNew();
            for (int i = 0; i < templateNum; i++)
            {
                if (timeout > 0 && watch.ElapsedMilliseconds > timeout)
                    return UFM_STATUS.UFM_ERR_TIME_OUT;

                if (templateSizeArray[i] == templateSize && templateArray[i].Take(templateSize).SequenceEqual(template.Take(templateSize)))
                {
                    matchIndex = i;
                    break;
                }
            }
            return UFM_STATUS.UFM_ERR_OK;
        }
    }
}
