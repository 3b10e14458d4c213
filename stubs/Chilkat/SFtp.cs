// Stand-in for Chilkat's SFTP component, written for this project: only the members the code calls,
// handing the transfer on to SSH.NET. UnlockComponent is a licence check: this stand-in holds no
// licence and accepts no unlock code.
using System;
using System.Collections.Generic;
using System.IO;
using Renci.SshNet;

namespace Chilkat
{
    public class SFtp
    {
        private string mcHost;
        private int mnPort;
        private SftpClient moClient;
        private readonly Dictionary<string, string> moHandles = new Dictionary<string, string>();

        public string LastErrorText { get; private set; } = string.Empty;
        public int ConnectTimeoutMs { get; set; }
        public int IdleTimeoutMs { get; set; }

        public bool UnlockComponent(string tcUnlockCode)
        {
            LastErrorText = "UnlockComponent: no licence is held by this stand-in; unlock code refused.";
            return false;
        }

        // Chilkat connects before it authenticates; SSH.NET does both in one step, so Connect only
        // checks that the server answers and AuthenticatePw logs in.
        public bool Connect(string tcHost, int tnPort)
        {
            try
            {
                using (var loSocket = new System.Net.Sockets.TcpClient())
                {
                    loSocket.Connect(tcHost, tnPort);
                }
                mcHost = tcHost;
                mnPort = tnPort;
                return true;
            }
            catch (Exception ex)
            {
                LastErrorText = ex.Message;
                return false;
            }
        }

        public bool AuthenticatePw(string tcUser, string tcPassword)
        {
            return Run(() =>
            {
                moClient = new SftpClient(mcHost, mnPort, tcUser, tcPassword);
                if (ConnectTimeoutMs > 0) moClient.ConnectionInfo.Timeout = TimeSpan.FromMilliseconds(ConnectTimeoutMs);
                moClient.Connect();
            });
        }

        public bool InitializeSftp() => Run(() =>
        {
            if (moClient == null || !moClient.IsConnected) throw new InvalidOperationException("Not authenticated.");
        });

        public bool DownloadFileByName(string tcRemotePath, string tcLocalPath) => Run(() =>
        {
            using (FileStream loFile = File.Create(tcLocalPath))
            {
                moClient.DownloadFile(tcRemotePath, loFile);
            }
        });

        // Returns a handle for UploadFile, or null when the remote file can't be opened.
        public string OpenFile(string tcRemotePath, string tcAccess, string tcDisposition)
        {
            string lcHandle = null;
            Run(() =>
            {
                using (moClient.Open(tcRemotePath, tcDisposition == "createTruncate" ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write)) { }
                lcHandle = Guid.NewGuid().ToString("N");
                moHandles[lcHandle] = tcRemotePath;
            });
            return lcHandle;
        }

        public bool UploadFile(string tcHandle, string tcLocalPath) => Run(() =>
        {
            using (FileStream loFile = File.OpenRead(tcLocalPath))
            {
                moClient.UploadFile(loFile, moHandles[tcHandle], true);
            }
        });

        public bool CloseHandle(string tcHandle) => Run(() =>
        {
            if (!moHandles.Remove(tcHandle)) throw new ArgumentException("Unknown handle.");
        });

        private bool Run(Action toAction)
        {
            try
            {
                toAction();
                return true;
            }
            catch (Exception ex)
            {
                LastErrorText = ex.Message;
                return false;
            }
        }
    }
}
