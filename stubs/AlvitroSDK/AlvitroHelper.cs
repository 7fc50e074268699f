// Stand-in for the AlvitroSDK sign-in and purchase helper: no store or account service is here,
// so the account is never premium; Auth answers "not premium" and the debug calls grant nothing.
// Only a test may set the premium flag, through the internal setter.
namespace AlvitroSDK
{
    public static class AlvitroHelper
    {
        public delegate void OnAuthEventHandler(bool isPremium);

        public static event OnAuthEventHandler AuthEvent;

        public static bool IsPremiumAccount { get; internal set; }

        public static bool _DebugAuthReturn;

        /// <summary>Sign-in and purchase: the stand-in has no service, so it reports the account as it is.</summary>
        public static void Auth() {
            UnityEngine.Debug.Log("AlvitroSDK stand-in: sign-in and purchase asked; no service here, premium " + IsPremiumAccount);
            AuthEvent?.Invoke(IsPremiumAccount);
        }

        public static void DebugAuthReturnSet(bool authReturn) => _DebugAuthReturn = authReturn;

        /// <summary>A debug switch of the premium state; the stand-in grants nothing and reports the account as it is.</summary>
        public static void DebugAuthChange(bool isPremium) => AuthEvent?.Invoke(IsPremiumAccount);
    }
}
