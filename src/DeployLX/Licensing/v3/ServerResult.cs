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
    }
}
