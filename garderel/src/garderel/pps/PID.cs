/*
 * Message ids for score upload and rank queries; each request code is odd and its response is the
 * next number.
 */
namespace garderel.pps
{
    public class PID
    {
        public const int UploadScoreRequest = 101;
        public const int UploadScoreResponse = 102;
        public const int GetRankRequest = 103;
        public const int GetRankResponse = 104;
    }
}
