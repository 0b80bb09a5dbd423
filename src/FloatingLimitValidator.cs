/*
 * Keeps a floating license checked out from a network server. A background thread started by Start
 * renews it on a fixed period and releases the license when renewal keeps failing for a whole
 * period. Stop and Run coordinate through two manual-reset events, and _thread is cleared under
 * ActionDispatcher.SyncRoot. Server replies are checked with an RSA public key whose modulus is
 * read from the low bits of an embedded image's pixels. Status changes go out to subscribers
 * through an aL delegate.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using DeployLX.Licensing.v3;

internal sealed partial class FloatingLicenseClient : IDisposable
{
    private readonly FloatingLimit _limit;
    private System.Threading.Thread _thread;
    private readonly ManualResetEvent _stopEvent;
    private readonly ManualResetEvent _stoppedEvent;
    private IPEndPoint _server;
    private byte[] _serverData;
    private readonly IPEndPoint _localEndPoint;
    private readonly IPEndPoint _broadcastEndPoint;
    private readonly IPEndPoint _multicastEndPoint;
    private aL _statusChanged;

    public FloatingLicenseClient(FloatingLimit limit)
    {
        _stopEvent = new ManualResetEvent(false);
        _stoppedEvent = new ManualResetEvent(false);
        _limit = limit;
        // The local, broadcast and multicast endpoints all use the limit's port.
        _localEndPoint = new IPEndPoint(IPAddress.Any, limit.Port);
        _broadcastEndPoint = new IPEndPoint(IPAddress.Broadcast, limit.Port);
        _multicastEndPoint = new IPEndPoint(new IPAddress(0xE0E0E0E0L), limit.Port);
    }

    /// <summary>
    /// Only the two wait handles are released, and only on an explicit Dispose; the finalizer path
    /// touches no managed objects.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            _stopEvent.Close();
            _stoppedEvent.Close();
        }
    }

    #region IDisposable Members

    public void Dispose()
    {
        Dispose(true);

        GC.SuppressFinalize(this);
    }
    ~FloatingLicenseClient()
    {
        Dispose(false);
    }

    #endregion

    public IPAddress GetServerAddress()
    {
        return _server == null ? null : _server.Address;
    }

    #region Message Handlers

    /// <summary>
    /// Synchronized methods lock on this instance, so adding and removing handlers cannot
    /// interleave.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Subscribe(aL handler)
    {
        _statusChanged += handler;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Unsubscribe(aL handler)
    {
        _statusChanged -= handler;
    }

    private void OnValidation(aM args)
    {
        if (_statusChanged != null)
            _statusChanged(this, args);
    }

    #endregion

    #region Encryptation

    private static bool VerifySignature(NetworkMessage message)
    {
        // The signature is cleared before serializing so the verified bytes are the message as it
        // was signed. The message is left with no signature afterwards.
        byte[] signature = message.Signature;
        message.Signature = null;

        using (RSACryptoServiceProvider rsa = CreateVerifier())
        {
            return rsa.VerifyData(message.ToBytes(), new SHA1Managed(), signature);
        }
    }

    private static RSACryptoServiceProvider CreateVerifier()
    {
        byte[] data;

        using (MemoryStream stm = new MemoryStream(ImageResources.Picture01Bytes, false))
        using (Bitmap img = Image.FromStream(stm) as Bitmap)
        {
            // Locking as 32-bit ARGB gives four bytes per pixel whatever the image's stored
            // format, which the bit reader's skip pattern relies on.
            BitmapData bmd = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            int size = bmd.Stride * bmd.Height;
            byte[] buffer = new byte[size];

            Marshal.Copy(bmd.Scan0, buffer, 0, buffer.Length);
            byte[] b = new byte[2];
            // The first two hidden bytes give the modulus length as an Int16. The modulus bytes
            // follow from the offset where the length ended.
            int offset = Decode(b, buffer, 0);

            data = new byte[BitConverter.ToInt16(b, 0)];
            Decode(data, buffer, offset);
            
            img.UnlockBits(bmd);
        }

        RSAParameters np = new RSAParameters();
        np.Modulus = data;
        // Public exponent 65537.
        np.Exponent = new byte[] { 0x01, 0x00, 0x01 };

        return Import(np);
    }

    private static RSACryptoServiceProvider Import(RSAParameters p)
    {
        RSAParameters key = new RSAParameters();
        key.Exponent = p.Exponent;
        key.Modulus = p.Modulus;

        // Private parts are copied only when D is present; a public-only key imports just the
        // modulus and exponent.
        if (p.D != null)
        {
            key.D = p.D;
            key.DP = p.DP;
            key.DQ = p.DQ;
            key.InverseQ = p.InverseQ;
            key.P = p.P;
            key.Q = p.Q;
        }

        CspParameters csp = new CspParameters(1, null, null);
        RSACryptoServiceProvider result = null;

        try
        {
            result = new RSACryptoServiceProvider(384, csp);
        }
        catch
        {
            // If the default key store cannot be used, creation is retried once with the machine
            // key store. A second failure propagates.
            csp.Flags |= CspProviderFlags.UseMachineKeyStore;

            result = new RSACryptoServiceProvider(384, csp);
        }

        result.ImportParameters(key);

        return result;
    }

    /// <summary>
    /// Builds one byte from the lowest bit of eight buffer bytes, least significant bit first,
    /// skipping every byte whose index mod 4 is 3. Starting at offset 0 it reads indices 0, 1, 2,
    /// 4, 5, 6, 8, 9 and leaves offset at 10.
    /// </summary>
    private static byte Decode(byte[] buffer, ref int offset)
    {
        byte bit = 0;

        for (int bitOffset = 0; bitOffset < 8; bitOffset++, offset++)
        {
            if ((offset % 4) == 3)
                offset++;
            bit |= (byte)((buffer[offset] & 0x01) << bitOffset);
        }

        return bit;
    }

    /// <summary>
    /// Fills the whole buffer and returns the next offset so a later read can continue in the same
    /// pixel data.
    /// </summary>
    private static int Decode(byte[] buffer, byte[] img, int offset)
    {
        for (int index = 0; index < buffer.Length; index++)
        {
            buffer[index] = Decode(img, ref offset);
        }
        return offset;
    }

    #endregion

    #region Send & Receive

    public aJ RequestCheckout(int timeout)
    {
        // With no known server, subscribers hear NoMachinesFound and NotValidated comes back
        // without any network traffic.
        if (_server == null)
            return OnValidation(aK.NoMachinesFound, aJ.NotValidated);

        NetworkMessage msg = new NetworkMessage(NetworkMessageType.Validate);
        msg.Values[StringDecoder.a("ᒵᓒᓌᓎᓗᓜᓎᒲᓍ")] = _limit.License.LicenseId;
        msg.Values[StringDecoder.a("ᒵᓒᓖᓒᓝᒲᓍ")] = _limit.Id;

        using (MemoryStream ms = new MemoryStream())
        {
            // The whole license file is sent as the payload along with the license and limit ids.
            _limit.License.LicenseFile.WriteTo(ms, false);
            msg.Payload = ms.ToArray();
        }

        NetworkMessage reply;

        return SendAndReceive(msg, timeout, out reply);
    }

    public aJ Query(int timeout)
    {
        NetworkMessage msg = new NetworkMessage(NetworkMessageType.Renew);

        NetworkMessage reply;

        return SendAndReceive(msg, timeout, out reply);
    }

    /// <summary>
    /// Raises the event and returns the same result so callers can report and return in one
    /// statement.
    /// </summary>
    private aJ OnValidation(aK status, aJ type)
    {
        OnValidation(new aM(status, type));

        return type;
    }

    #endregion

    #region Worker

    internal void Start()
    {
        SecurityChecks.IsCallerAssignableTo(typeof(FloatingLimit));

        lock (ActionDispatcher.SyncRoot)
        {
            // Only one worker runs at a time; a second Start while the thread is alive does
            // nothing.
            if (_thread == null)
            {
                _thread = new Thread(Run);
                _thread.IsBackground = true;
                _thread.Start();
                _stopEvent.Reset();
            }
        }
    }

    private void Run()
    {
        // The period is half of RenewInterval scaled to milliseconds, never under one second:
        // RenewInterval 60 gives 30000 ms, 1 gives 1000 ms.
        int wait = Math.Max(1000, _limit.RenewInterval * 500);

        while (!_stopEvent.WaitOne(wait, true))
        {
            TimeoutCounter time = new TimeoutCounter(wait);

            NetworkMessage message = new NetworkMessage(NetworkMessageType.Renew);

            // Within one period, a failed renewal is retried once a second. If the period runs out
            // before any success, the license is released and the worker ends.
            while (!time.Expired && !Renew(message))
            {
                Thread.Sleep(1000);
            }

            if (time.Expired)
            {
                ActionDispatcher.ReleaseLicense(_limit.License);
                break;
            }
        }

        // Clearing the thread under the lock lets a later Start create a new worker. Setting the
        // stopped event tells a waiting Stop the worker has exited.
        lock (ActionDispatcher.SyncRoot)
            _thread = null;

        _stoppedEvent.Set();
    }

    #endregion

    #region Shutdown

    internal void Stop(int timeout)
    {
        // The stopped event is reset before the stop is signalled so a leftover signal from an
        // earlier run cannot satisfy the wait.
        _stoppedEvent.Reset();

        _stopEvent.Set();

        // A worker that does not exit within the timeout is aborted, and any exception from the
        // abort is ignored.
        if (!_stoppedEvent.WaitOne(timeout, true))
        {
            if (_thread != null)
            {
                try
                {
                    _thread.Abort();
                }
                catch {}
            }
        }

        _thread = null;
    }

    #endregion
}

/// <summary>
/// Tracks how much of a millisecond budget is left, measured from construction with DateTime.Now. A
/// timeout of -1 means no limit.
/// </summary>
internal sealed class TimeoutCounter
{
    readonly DateTime _started;
    readonly int _timeout;

    public TimeoutCounter(int timeout)
    {
        _timeout = timeout;
        _started = DateTime.Now;
    }

    /// <summary>
    /// Never true for -1; otherwise true once no time remains.
    /// </summary>
    public bool Expired { get { return _timeout != -1 && Remaining == 0; } }

    public int Remaining
    {
        get
        {
            if (_timeout == -1)
                return -1;

            DateTime now = DateTime.Now;

            TimeSpan diff = now - _started;

            // Below zero is clamped to 0. With a 5000 ms timeout and 6200 ms elapsed, 5000 - 6200
            // = -1200, so Remaining is 0 and Expired is true.
            int wait = _timeout - (int)diff.TotalMilliseconds;

            if (wait < 0)
                return 0;

            return wait;
        }
    }
}
