// Stand-in for Chilkat's SFTP component, written for this project: only the members the code calls.
// UnlockComponent is a licence check: this stand-in holds no licence and accepts no unlock code, and
// the component does no work until it is unlocked, so every other call refuses and nothing moves.
namespace Chilkat
{
    public class SFtp
    {
        private const string NotUnlocked = "The component is not unlocked: no licence is held by this stand-in.";

        public string LastErrorText { get; private set; } = string.Empty;
        public int ConnectTimeoutMs { get; set; }
        public int IdleTimeoutMs { get; set; }

        public bool UnlockComponent(string tcUnlockCode) => Refuse();

        public bool Connect(string tcHost, int tnPort) => Refuse();

        public bool AuthenticatePw(string tcUser, string tcPassword) => Refuse();

        public bool InitializeSftp() => Refuse();

        public bool DownloadFileByName(string tcRemotePath, string tcLocalPath) => Refuse();

        // Returns the handle for UploadFile: none while the component is not unlocked.
        public string OpenFile(string tcRemotePath, string tcAccess, string tcDisposition)
        {
            Refuse();
            return null;
        }

        public bool UploadFile(string tcHandle, string tcLocalPath) => Refuse();

        public bool CloseHandle(string tcHandle) => Refuse();

        private bool Refuse()
        {
            LastErrorText = NotUnlocked;
            return false;
        }
    }
}
