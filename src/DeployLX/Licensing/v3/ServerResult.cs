using System;

namespace DeployLX.Licensing.v3
{
    /// <summary>
    /// Because the class is serializable, the exception and license it carries must be serializable
    /// too.
    /// </summary>
    [Serializable]
    internal sealed class ServerResult
    {
        private bool _success;
        private Exception _exception;
        private SecureLicense _copyLicense;
        private bool _retry;
        /// <summary>
        /// Set only by an answer from a real server; the stand-in never declines.
        /// </summary>
        private bool _declined;

        /// <summary>
        /// All values are fixed here; the class exposes no setters.
        /// </summary>
        public ServerResult(bool success, Exception exception, SecureLicense copyLicense, bool retry)
        {
            _success = success;
            _exception = exception;
            _copyLicense = copyLicense;
            _retry = retry;

        }

        public bool Success
        {
            get { return _success; }
        }
        public Exception Exception
        {
            get { return _exception; }
        }
        public SecureLicense CopyLicense
        {
            get { return _copyLicense; }
        }
        public bool Retry
        {
            get { return _retry; }
        }
        /// <summary>
        /// True when the server answered and declined.
        /// </summary>
        public bool Declined
        {
            get { return _declined; }
        }
        /// <summary>
        /// The server's copy of the license (CopyLicense) as license state, or null.
        /// </summary>
        public ServerState InnerState
        {
            get { return _copyLicense == null ? null : new ServerState(_copyLicense, null); }
        }
    }

    /// <summary>
    /// The license state a server sends back: its copy of the license and the arguments to
    /// validate it with.
    /// </summary>
    [Serializable]
    internal sealed class ServerState
    {
        private readonly SecureLicense _license;
        private readonly object _arguments;

        public ServerState(SecureLicense license, object arguments)
        {
            _license = license;
            _arguments = arguments;
        }
        public SecureLicense License
        {
            get { return _license; }
        }
        public object Arguments
        {
            get { return _arguments; }
        }
        /// <summary>
        /// The limits of the server's copy.
        /// </summary>
        public LimitCollection GetLimits()
        {
            return _license.Limits;
        }
    }
}
