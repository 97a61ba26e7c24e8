/*
 * Holds one authentication entry taken from a server reply: an Id and a raw result text. Each read
 * of ResultCode maps that text to an OCVAuthenticationStatus.
 */
using static Com.HP.HPXML.Mapper.UiElementMapper;

namespace Com.HP.App.Alerts
{
    public class AuthenticationResponse
    {
        string id;
        string result;

        public AuthenticationResponse()
        {
            id = null;
            result = null;
        }

        public AuthenticationResponse(string id, string result)
        {
            this.id = id;
            this.result = result;
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// The match ignores case and is worked out again on every read, so setting Result later
        /// changes the code. UnableToVerify and LimitExceeded both give NotFound. A null or
        /// unmatched text, such as "Verified", falls through to UnKnown, because string.Compare
        /// never returns 0 here for it. For example, "verifiedgenuinehp" gives GenuineHP.
        /// </summary>
        public OCVAuthenticationStatus ResultCode
        {
            get
            {
                if (string.Compare(result, "FirstTimeVerifiedGenuineHP", true) == 0)
                {
                    return OCVAuthenticationStatus.FirstGenuineHP;
                }
                else if (string.Compare(result, "VerifiedGenuineHP", true) == 0)
                {
                    return OCVAuthenticationStatus.GenuineHP;
                }
                else if (string.Compare(result, "VerifiedNonHP", true) == 0)
                {
                    return OCVAuthenticationStatus.NotGenuineHP;
                }
                else if (string.Compare(result, "UnableToVerify", true) == 0)
                {
                    return OCVAuthenticationStatus.NotFound;
                }
                else if (string.Compare(result, "LimitExceeded", true) == 0)
                {
                    return OCVAuthenticationStatus.NotFound;
                }
                return OCVAuthenticationStatus.UnKnown;
            }
        }

        public string Result
        {
            get { return result; }
            set { result = value; }
        }
    }
}
