/*
 * Keeps the state for one licensing check of a type or instance, and forwards usage mode, saved
 * keys and services to the System.ComponentModel.LicenseContext it wraps. The type-and-instance
 * constructor unpacks a bundle from the licensed assembly's ProductAttribute. It checks a header
 * and a version, RSA-verifies and decrypts a payload with a key read from bits of an image
 * resource, and then takes out a signature suffix, three symmetric keys and a public modulus. Each
 * of these secrets is re-encrypted under a random per-instance session key, and later methods
 * decrypt them only while they need them. Alongside this the context collects validation records,
 * owns licenses and license files for disposal, finds the ASP.NET page and HttpContext, shows
 * Windows Forms dialogs, and runs delayed-limit and report threads.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Xml;
using DeployLX.Licensing.v3;

[ComVisible(false)]
internal sealed partial class LicenseContext : System.ComponentModel.LicenseContext, IDisposable
{
	/// <summary>
	/// Expected first bytes of the unpacked bundle. If they do not match, the constructor returns
	/// early and leaves every key field null.
	/// </summary>
	private static readonly byte[] BundleHeader;
	private static readonly Version CurrentVersion;
	/// <summary>
	/// Set equal to CurrentVersion (3.0) by the static constructor. The bundle's version must match
	/// it exactly, or the constructor returns early.
	/// </summary>
	public static readonly Version RequiredVersion;
	/// <summary>
	/// Public exponent given to every RSA provider that CreateRsaProvider builds.
	/// </summary>
	private static readonly byte[] RsaExponent;
	/// <summary>
	/// ThreadStatic, so each thread reads and writes its own copy. The lock in SetCurrent does not
	/// make this value shared between threads.
	/// </summary>
	[ThreadStatic]
	private static LicenseContext current;

	/// <summary>
	/// The wrapped context. UsageMode, GetSavedLicenseKey, SetSavedLicenseKey and GetService all
	/// delegate to it. The license-based constructor sets it only after the caller check passes.
	/// </summary>
	private readonly System.ComponentModel.LicenseContext originalContext;
	/// <summary>
	/// Holds the licenses and license files added through TrackLicense and TrackLicenseFile,
	/// without duplicates. Dispose releases them, except for the primary license and the primary
	/// license's file.
	/// </summary>
	private readonly ArrayList ownedObjects;
	/// <summary>
	/// Set by BindLicense. It is kept out of disposal in Dispose so that the caller can keep using
	/// it.
	/// </summary>
	private SecureLicense primaryLicense;
	/// <summary>
	/// Set by ApplyLicenseFile from the file's Licenses by id, and reset to null by
	/// ActivateLicense.
	/// </summary>
	internal SecureLicense boundLicense;
	internal LicenseFile licenseFile;
	/// <summary>
	/// Parent record that EnsureContextRecord creates on the first reported record. Later records
	/// nest under it until ActivateLicense clears it.
	/// </summary>
	private ValidationRecord contextRecord;
	private Page page;
	private HttpContext httpContext;
	/// <summary>
	/// Sixteen bytes from the bundle. In ComputeStatus every license signature must end with the
	/// Base64 form of these bytes, which is 24 characters long.
	/// </summary>
	private readonly byte[] signatureSuffix;
	private SuperFormTheme theme;
	private readonly byte[] publicKeyModulus;
	/// <summary>
	/// After construction, these four fields and bundleModulus hold ciphertext under sessionKey
	/// (AES with a zero IV), not the plain keys. Every user decrypts a short-lived copy and clears
	/// it.
	/// </summary>
	private readonly byte[] serializationKey;
	private readonly byte[] xorKey;
	private readonly byte[] activationKey;
	private readonly byte[] bundleModulus;
	/// <summary>
	/// Thirty-two random bytes made per instance. It stays null when the license-based constructor
	/// runs, so LoadLicenseData returns false for such contexts.
	/// </summary>
	private readonly byte[] sessionKey;
	private string id;
	/// <summary>
	/// Lazy tri-state caches: 0 means not yet computed, 1 means true, 2 means false.
	/// </summary>
	private int desktopHostState;
	private int webHostState;
	private Hashtable values;
	private bool prepared;
	private bool registered;
	private bool failed;
	private bool busy;
	private object instance;
	private Type licensedType;
	private LicenseRequest request;
	private LicenseOptions options;
	private string assemblyName;
	private ValidationRecordCollection records;
	private ValidationRecord lastRecord;
	private SecureLicense license;
	private bool validating;
	private bool delayedRunning;
	private int statusCode;
	private Hashtable pageHandlers;
	/// <summary>
	/// Ten slots filled by LoadNativeHandles. Slots 0 and 1 take module lookups, slots 2 and 3 take
	/// function lookups, and the rest stay zero.
	/// </summary>
	private IntPtr[] nativeHandles;
	private LicenseForm form;
	private Thread backgroundThread;
	private string reportUrl;
	/// <summary>
	/// Keyed by DelayedLimit.Id and holding one ei worker per limit. Created lazily, so null means
	/// that no limit was ever registered.
	/// </summary>
	private Hashtable delayedLimits;
	private ArrayList observers;
	private SecureLicenseCollection licenses;
	/// <summary>
	/// Failure counter and its time stamp, updated by RecordFailure and reset by ResetFailures.
	/// </summary>
	private int failureCount;
	private DateTime lastFailure;
	/// <summary>
	/// Zero until BuildActivationKey first runs. After that, every activation key built by this
	/// context reuses the same tick value.
	/// </summary>
	private long activationTicks;

	static LicenseContext()
	{
		// Static values are set once per AppDomain, before any instance is created.
		BundleHeader = new byte[] { 88, 76, 75 };
		CurrentVersion = new Version(3, 0);
		RequiredVersion = CurrentVersion;
		RsaExponent = new byte[] { 1, 0, 1 };
	}

	/// <summary>
	/// Builds a context around a license that has already been obtained, and loads no bundle keys.
	/// The collections are created before the caller check, so a context that fails the check is
	/// still usable but empty. The licensed type and instance come from the template or, if there
	/// is none, from ActionDispatcher's current context. With neither, the type is SecureLicense
	/// and the instance is the license itself.
	/// </summary>
	internal LicenseContext(SecureLicense license, LicenseContext template)
	{
		this.ownedObjects = new ArrayList();
		this.id = Guid.NewGuid().ToString("D");
		this.values = new Hashtable();
		this.records = new ValidationRecordCollection();
		this.nativeHandles = new IntPtr[10];
		this.observers = new ArrayList();
		this.licenses = new SecureLicenseCollection();
		// When the check fails, originalContext, licensedType, instance and license all stay null.
		if (!SecurityChecks.IsCalledFromCallingAssembly())
			return;
		this.originalContext = LicenseManager.CurrentContext;
		if (template == null)
			template = ActionDispatcher.GetCurrentContext();
		if (template == null)
		{
			this.licensedType = typeof(SecureLicense);
			this.instance = license;
		}
		else
		{
			this.licensedType = template.licensedType;
			this.instance = template.instance;
		}
		this.license = license;
	}

	/// <summary>
	/// Loads the signed key bundle for the licensed type's assembly. When no type can be found, or
	/// the header or version does not match, the constructor returns early and every key field
	/// stays null. A missing ProductAttribute throws a SecureLicenseException, and so does a failed
	/// RSA check.
	/// </summary>
	internal LicenseContext(System.ComponentModel.LicenseContext original, Type licensedType, object instance, LicenseRequest requestInfo)
	{
		this.ownedObjects = new ArrayList();
		this.id = Guid.NewGuid().ToString("D");
		this.values = new Hashtable();
		this.records = new ValidationRecordCollection();
		this.nativeHandles = new IntPtr[10];
		this.observers = new ArrayList();
		this.licenses = new SecureLicenseCollection();
		// The result of this check is not used, and construction continues in either case.
		SecurityChecks.IsCalledFromCallingAssembly();
		this.originalContext = original;
		this.licensedType = licensedType;
		this.instance = instance;
		this.request = requestInfo;
		// When no type is given, the type is taken from the instance.
		if (this.licensedType == null && instance != null)
			this.licensedType = instance.GetType();
		if (this.licensedType == null) return;
		// The attribute's field a is passed through BrowserLauncher.Unscramble and then Inflate to
		// give the raw bundle bytes.
		ProductAttribute aTag = (ProductAttribute)Attribute.GetCustomAttribute(this.licensedType.Assembly, typeof(ProductAttribute));
		byte[] data;
		if (aTag != null)
			data = BrowserLauncher.Inflate(BrowserLauncher.Unscramble(aTag.a, "xp1ŕ\"ŽĘˇ\u012CżìŤĂ/­ĺöőĹ,Ű÷Ŕßž¨#7ś\u0151ů\u0360G@b&\u034A$¨Î??н><ĽÎҤ 4Ě\u0358\u0374îŘ7,ĆżŚarŕyAqŰ:¤­ľŔ$ÍȰAżˇP÷<ʸſG\u0377\u0363<ÁŞTô3Ψźµ3Ă؆9ăťbű¤|6@@;Ťě0Ĺßâůť-ćĺü\u0364aźg÷ÚÖ_ô \u034Cţ!Ţű\u034DÂźýĘ\u0358\u036C8\u0363[őţýŮüťoâ?ÍÖçƞγ˘9\u0370Ę@ĆÍ\u034Cű1ľ§ ×z«\u031Açăüaű'\u0377÷¨>{\u0356{Êňë3ÜFÉ×\u035Căxź;\u036Fý)ýŰúĺĆ߶ŤÚ\u031Cř<˩\u0356cŐ@ř\u031C{\u0364@ßgmŞ aîO[.ŹŚďÇ<\u0372\u035Cę?×µ®3À¤\"Ř?\u0350®\u035006ߋ´U{̺ߤ\u0376\u0365}ĘXÁýř°]\u033A}"));
		else
			throw new SecureLicenseException("003-Unable to retrieve embedded licensing bundleB", (Exception)null, ErrorSeverity.Critical, new object[] { licensedType.Assembly });
		// Compares the header byte by byte. After the loop, index points just past the header.
		int index = 0;
		for (; index < BundleHeader.Length; ++index)
		{
			if ((int)data[index] != (int)BundleHeader[index])
				return;
		}
		// The version is packed into 32 bits, with the major part in the high 16 bits and the
		// minor part in the low 16 bits. For example, 196608 (0x00030000) gives major 3, minor 0,
		// which equals RequiredVersion.
		int int32 = BitConverter.ToInt32(data, index);
		index = index + 4;
		if (new Version(int32 >> 16, int32 & (int)ushort.MaxValue) != RequiredVersion)
			return;
		// This 128-byte block does two jobs. Its first 16 bytes are the AES IV and its next 32
		// bytes are the AES key for the 32-byte block that follows. The whole block is later the
		// RSA signature checked against the payload.
		byte[] numArray = new byte[128];
		LicenseContext.ReadBlock(data, numArray, ref index);
		RijndaelManaged rijndaelManaged = new RijndaelManaged();
		byte[] rgbKey;
		try
		{
			rgbKey = new byte[16];
			Buffer.BlockCopy(numArray, 0, rgbKey, 0, rgbKey.Length);
			rijndaelManaged.IV = rgbKey;
			rgbKey = new byte[32];
			Buffer.BlockCopy(numArray, rijndaelManaged.IV.Length, rgbKey, 0, rgbKey.Length);
			rijndaelManaged.Key = rgbKey;
			rgbKey = new byte[32];
			// The plaintext of this second block becomes the IV of the payload decryption further
			// down.
			LicenseContext.ReadBlock(data, rgbKey, ref index);
			rgbKey = rijndaelManaged.CreateDecryptor().TransformFinalBlock(rgbKey, 0, rgbKey.Length);
		}
		finally
		{
			rijndaelManaged?.Dispose();
		}
		// The payload key is 32 bytes taken from offset 128 of a second image resource.
		byte[] buffer = new byte[32];
		Buffer.BlockCopy(ImageResources.Picture12Bytes, 128, buffer, 0, buffer.Length);
		// A four-byte length comes before the payload, so reading starts at index + 4.
		byte[] array = new byte[BitConverter.ToInt32(data, index)];
		int index1 = index + 4;
		LicenseContext.ReadBlock(data, array, ref index1);
		byte[] keyBytes;
		using (MemoryStream memoryStream = new MemoryStream(ImageResources.Picture01Bytes))
		{
			using (Bitmap image = Image.FromStream((Stream)memoryStream) as Bitmap)
			{
				// Locks the pixels as 32bppArgb so the byte layout is fixed. The first two hidden
				// bytes give an Int16 key length, and reading goes on from the offset that
				// ReadHiddenBytes returns.
				BitmapData bitmapdata = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
				byte[] destination = new byte[bitmapdata.Stride * bitmapdata.Height];
				Marshal.Copy(bitmapdata.Scan0, destination, 0, destination.Length);
				byte[] a3 = new byte[2];
				int a1 = LicenseContext.ReadHiddenBytes(a3, destination, 0);
				keyBytes = new byte[(int)BitConverter.ToInt16(a3, 0)];
				LicenseContext.ReadHiddenBytes(keyBytes, destination, a1);
				image.UnlockBits(bitmapdata);
			}
		}
		// The hidden key is still plain text here, so the provider is built with encrypted set to
		// false. If verification fails, the payload and key are cleared before the throw.
		using (RSACryptoServiceProvider verifier = this.CreateRsaProvider(keyBytes, false))
		{
			if (!verifier.VerifyData(array, (object)new SHA1Managed(), numArray))
			{
				Array.Clear((Array)array, 0, array.Length);
				Array.Clear((Array)keyBytes, 0, keyBytes.Length);
				throw new SecureLicenseException("011-Invalid signatureB");
			}
		}
		RijndaelManaged rijndaelManaged1 = new RijndaelManaged();
		try
		{
			// Decrypts the payload after the signature passes. The IV and key arrays are cleared
			// right after they are assigned.
			rijndaelManaged1.IV = rgbKey;
			rijndaelManaged1.Key = buffer;
			Array.Clear((Array)rgbKey, 0, rgbKey.Length);
			Array.Clear((Array)buffer, 0, buffer.Length);
			array = rijndaelManaged1.CreateDecryptor().TransformFinalBlock(array, 0, array.Length);
		}
		finally
		{
			rijndaelManaged1?.Dispose();
		}
		// The payload plaintext holds an Int16 length N, N bytes of DES ciphertext starting at
		// offset 2, and then an 8-byte DES key and an 8-byte IV. For example, N = 200 puts the key
		// at 202 and the IV at 210.
		byte[] destinationArray = new byte[(int)BitConverter.ToInt16(array, 0)];
		index = destinationArray.Length + 2;
		DESCryptoServiceProvider cryptoServiceProvider = new DESCryptoServiceProvider();
		byte[] buffer1 = new byte[8];
		LicenseContext.ReadBlock(array, buffer1, ref index);
		cryptoServiceProvider.Key = buffer1;
		byte[] buffer2 = new byte[8];
		LicenseContext.ReadBlock(array, buffer2, ref index);
		cryptoServiceProvider.IV = buffer2;
		destinationArray = cryptoServiceProvider.CreateDecryptor().TransformFinalBlock(array, 2, destinationArray.Length);
		Array.Clear((Array)data, 0, data.Length);
		Array.Clear((Array)array, 0, array.Length);
		// The DES plaintext is reversed before it is read. Fields start at offset 32: 16 suffix
		// bytes, then 32 bytes each for the serialization, XOR and activation keys, ending at 144.
		// The byte at 144 is skipped.
		Array.Reverse((Array)destinationArray, 0, destinationArray.Length);
		int index2 = 32;
		this.signatureSuffix = new byte[16];
		LicenseContext.ReadBlock(destinationArray, this.signatureSuffix, ref index2);
		this.serializationKey = new byte[32];
		LicenseContext.ReadBlock(destinationArray, this.serializationKey, ref index2);
		this.xorKey = new byte[32];
		LicenseContext.ReadBlock(destinationArray, this.xorKey, ref index2);
		this.activationKey = new byte[32];
		LicenseContext.ReadBlock(destinationArray, this.activationKey, ref index2);
		++index2;
		// The byte at 145 times 8 gives the modulus length, so a value of 16 means a 128-byte
		// modulus read from offset 146.
		int length1 = (int)destinationArray[index2++] << 3;
		this.publicKeyModulus = new byte[length1];
		LicenseContext.ReadBlock(destinationArray, this.publicKeyModulus, ref index2);
		Array.Clear((Array)destinationArray, 0, destinationArray.Length);
		// Makes a fresh session key and re-encrypts each secret under it with a zero IV. Each
		// plain original is cleared right after its ciphertext is stored.
		RNGCryptoServiceProvider cryptoServiceProvider1 = new RNGCryptoServiceProvider();
		this.sessionKey = new byte[32];
		cryptoServiceProvider1.GetBytes(this.sessionKey);
		RijndaelManaged rijndaelManaged2 = new RijndaelManaged();
		try
		{
			rijndaelManaged2.IV = new byte[16];
			rijndaelManaged2.Key = this.sessionKey;
			byte[] rgbData1 = this.serializationKey;
			this.serializationKey = rijndaelManaged2.CreateEncryptor().TransformFinalBlock(this.serializationKey, 0, this.serializationKey.Length);
			Array.Clear((Array)rgbData1, 0, rgbData1.Length);
			byte[] rgbData2 = this.xorKey;
			this.xorKey = rijndaelManaged2.CreateEncryptor().TransformFinalBlock(this.xorKey, 0, this.xorKey.Length);
			Array.Clear((Array)rgbData2, 0, rgbData2.Length);
			byte[] rgbData3 = this.activationKey;
			this.activationKey = rijndaelManaged2.CreateEncryptor().TransformFinalBlock(this.activationKey, 0, this.activationKey.Length);
			Array.Clear((Array)rgbData3, 0, rgbData3.Length);
			byte[] rgbData4 = this.publicKeyModulus;
			this.publicKeyModulus = rijndaelManaged2.CreateEncryptor().TransformFinalBlock(this.publicKeyModulus, 0, this.publicKeyModulus.Length);
			Array.Clear((Array)rgbData4, 0, rgbData4.Length);
			this.bundleModulus = rijndaelManaged2.CreateEncryptor().TransformFinalBlock(keyBytes, 0, keyBytes.Length);
			Array.Clear((Array)keyBytes, 0, keyBytes.Length);
		}
		finally
		{
			rijndaelManaged2?.Dispose();
		}
	}

	/// <summary>
	/// Copies exactly target.Length bytes and moves offset forward by the same amount, so calls
	/// made one after another read consecutive fields. Buffer.BlockCopy throws if source is too
	/// short.
	/// </summary>
	private static void ReadBlock(byte[] source, byte[] target, ref int offset)
	{
		Buffer.BlockCopy(source, offset, target, 0, target.Length);
		offset += target.Length;
	}

	/// <summary>
	/// Builds one byte, least significant bit first, from bit 0 of eight pixel bytes, skipping
	/// every byte where offset % 4 == 3. For example, starting at 0 it reads bytes 0, 1, 2, 4, 5,
	/// 6, 8 and 9, and leaves offset at 10.
	/// </summary>
	private static byte ReadHiddenByte(byte[] pixels, ref int offset)
	{
		byte num1 = 0;
		int num2 = 0;
		while (num2 < 8)
		{
			if (offset % 4 == 3)
				++offset;
			num1 |= (byte)((1U & (uint)pixels[offset]) << num2);
			++num2;
			++offset;
		}
		return num1;
	}

	/// <summary>
	/// Fills target one byte at a time and returns the next unread offset so that the caller can
	/// continue from it. Reading two bytes from 0 ends at 21.
	/// </summary>
	private static int ReadHiddenBytes(byte[] target, byte[] pixels, int offset)
	{
		for (int index = 0; index < target.Length; ++index)
			target[index] = LicenseContext.ReadHiddenByte(pixels, ref offset);
		return offset;
	}

	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize((object)this);
	}

	/// <summary>
	/// Does work only when disposing is true, which makes the finalizer path a no-op. Clears the
	/// license list, disposes any open form, and disposes owned licenses and files, skipping the
	/// primary license and the LicenseFile of that license.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (!disposing)
			return;
		this.licenses.Clear();

		if (this.form != null && !this.form.IsDisposed)
			this.form.Dispose();
		foreach (object any in this.ownedObjects)
		{
			if (any is SecureLicense secureLicense)
			{
				if (secureLicense != this.primaryLicense)
					((IDisposable)secureLicense).Dispose();
			}
			else if (any is LicenseFile file && (this.primaryLicense == null || this.primaryLicense.LicenseFile != file))
				((IDisposable)file).Dispose();
		}
	}

	~LicenseContext() => this.Dispose(false);

	public string GetId()
	{
		return this.id;
	}

	public override LicenseUsageMode UsageMode => this.originalContext.UsageMode;

	/// <summary>
	/// Computes ValueConverter.IsWebHostingEnvironment once and returns that cached value.
	/// </summary>
	public bool IsDesktopHost()
	{
		if (this.desktopHostState == 0)
			this.desktopHostState = ValueConverter.IsWebHostingEnvironment() ? 1 : 2;
		return this.desktopHostState == 1;
	}

	public bool IsWebService()
	{
		return this.instance is WebService;
	}

	/// <summary>
	/// Computes ValueConverter.IsNonInteractiveProcess once and returns that cached value.
	/// </summary>
	public bool IsWebHost()
	{
		if (this.webHostState == 0)
			this.webHostState = ValueConverter.IsNonInteractiveProcess() ? 1 : 2;
		return this.webHostState == 1;
	}

	/// <summary>
	/// All dialog methods here check this gate first. It is true only when both host checks are
	/// false and the request is not marked as evaluation.
	/// </summary>
	public bool CanRun()
	{
		return !this.IsWebHost() && !this.IsDesktopHost() && !this.GetRequest().GetEvaluation();
	}

	public Hashtable GetValues()
	{
		return this.values;
	}

	internal bool IsPrepared()
	{
		return this.prepared;
	}

	internal void SetPrepared(bool value)
	{
		this.prepared = value;
	}

	public bool IsRegistered()
	{
		return this.registered;
	}

	public void SetRegistered(bool value)
	{
		this.registered = value;
	}

	public bool HasFailed()
	{
		return this.failed;
	}

	/// <summary>
	/// Failure is sticky: passing false leaves the flag as it was, so once it is set nothing here
	/// clears it.
	/// </summary>
	public void MarkFailed(bool value)
	{
		this.failed |= value;
	}

	public bool IsBusy()
	{
		return this.busy;
	}

	public void SetBusy(bool value)
	{
		this.busy = value;
	}

	public object GetInstance()
	{
		return this.instance;
	}

	public Type GetLicensedType()
	{
		return this.licensedType;
	}

	/// <summary>
	/// When no request was supplied, this creates and seals an empty default one, so callers never
	/// get null.
	/// </summary>
	public LicenseRequest GetRequest()
	{
		if (this.request == null)
		{
			this.request = new LicenseRequest();
			this.request.Seal();
		}
		return this.request;
	}

	/// <summary>
	/// Uses the request's options first and the type's LicenseAttribute second. The result is
	/// cached only when one of them is non-null.
	/// </summary>
	public LicenseOptions GetOptions()
	{
		if (this.options == null)
		{
			this.options = this.GetRequest().GetOptions();
			if (this.options == null)
				this.options = LicenseAttribute.GetOptions(this.licensedType);
		}
		return this.options;
	}

	internal string GetAssemblyName()
	{
		// Stays null when there is no licensed type.
		if (this.assemblyName == null && this.licensedType != (Type)null)
			this.assemblyName = this.licensedType.Assembly.GetName().Name;
		return this.assemblyName;
	}

	public ValidationRecordCollection GetRecords()
	{
		return this.records;
	}

	public ValidationRecord GetLastRecord() => this.lastRecord;

	public SecureLicense GetLicense() => this.license;

	public bool HasDelayedLimits()
	{
		return this.delayedLimits != null && this.delayedLimits.Count > 0;
	}

	public bool HasPendingValidation()
	{
		return this.validating;
	}

	internal bool HasObservers()
	{
		return this.observers != null && this.observers.Count > 0;
	}

	internal bool IsMonitorAlive()
	{
		return this.backgroundThread != null && this.backgroundThread.IsAlive;
	}

	public bool IsDelayedRunning()
	{
		return this.delayedRunning;
	}

	/// <summary>
	/// Works as a one-way latch: after the flag becomes true, later calls cannot clear it.
	/// </summary>
	public void SetDelayedRunning(bool value)
	{
		if (this.delayedRunning)
			return;
		this.delayedRunning = value;
	}

	public int GetStatusCode()
	{
		return this.statusCode;
	}

	public void SetStatusCode(int value)
	{
		this.statusCode = value;
	}

	public static LicenseContext GetCurrent()
	{
		return LicenseContext.current;
	}

	public static void SetCurrent(LicenseContext context)
	{
		lock (ActionDispatcher.SyncRoot)
			LicenseContext.current = context;
	}

	public DateTime GetExpiryDate()
	{
		// DateTime.MinValue means no expiry is set and returns the current UTC time. A future date
		// is returned as it is. A date in the past throws, so one day ago throws while one day
		// ahead is returned.
		DateTime valueOrDefault = this.GetRequest().GetExpiryDate();
		if (valueOrDefault == DateTime.MinValue)
			return DateTime.UtcNow;
		if (!(valueOrDefault < DateTime.UtcNow))
			return valueOrDefault;
		throw new SecureLicenseException("Expiration date for the license was invalid due to the function being cached for too long");
	}

	public override string GetSavedLicenseKey(Type type, Assembly resourceAssembly)
	{
		return this.originalContext.GetSavedLicenseKey(type, resourceAssembly);
	}

	public override void SetSavedLicenseKey(Type type, string key)
	{
		this.originalContext.SetSavedLicenseKey(type, key);
	}

	public override object GetService(Type serviceType)
	{
		return this.originalContext.GetService(serviceType);
	}

	/// <summary>
	/// Disposes the context only when no delayed limit, background thread or observer might still
	/// use it. Otherwise it only closes the dialog.
	/// </summary>
	internal void ReleaseIfIdle()
	{
		if (!this.HasDelayedLimits() && !this.IsMonitorAlive() && !this.HasObservers())
		{
			this.Dispose();
		}
		else
		{
			this.CloseDialog();
		}
	}

	/// <summary>
	/// Contexts made this way are marked prepared. CreateForInstance does not do this.
	/// </summary>
	public static LicenseContext Create(SecureLicense license, LicenseContext template)
	{
		LicenseContext context = new LicenseContext(license, template);
		context.SetPrepared(true);
		return context;
	}

	public static LicenseContext Create(SecureLicense license)
	{
		return LicenseContext.Create(license, (LicenseContext)null);
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public static LicenseContext CreateForInstance(object obj)
	{
		SecurityChecks.ThrowIfNull(obj, "obj");
		// Runs the bundle-loading constructor, so it throws when the object's assembly has no
		// ProductAttribute or the bundle signature fails.
		return new LicenseContext(LicenseManager.CurrentContext, obj.GetType(), obj, (LicenseRequest)null);
	}

	/// <summary>
	/// Searches in order: the instance as a Page, the instance's Page, and then the current
	/// request's handler. The finally block stores the result, but a null result is searched for
	/// again on the next call.
	/// </summary>
	public Page GetPage()
	{
		if (this.page != null)
			return this.page;
		if (!ValueConverter.IsAspNetHosted())
			return (Page)null;
		HttpContext current = (HttpContext)null;
		Page result = (Page)null;
		try
		{
			if (this.instance is Control)
			{
				result = this.instance as Page;
				if (result != null)
					return result;
				result = ((Control)this.instance).Page;
				if (result != null)
					return result;
			}
			current = HttpContext.Current;
			if (current != null)
				result = current.Handler as Page;
			return result;
		}
		finally
		{
			this.page = result;
		}
	}

	/// <summary>
	/// Keeps one handler per contentType. Registering again updates that handler's fields in place.
	/// When no page can be found, it adds a Low-severity record and returns false. Otherwise it
	/// hooks Init, Load and PreRender, and each successful call adds these subscriptions again.
	/// </summary>
	public bool RegisterPageHandlers(string content, string contentType, Control control, PanelPlacement placement, bool showOnce)
	{
		if (this.pageHandlers == null)
			this.pageHandlers = new Hashtable();
		SecurityChecks.ThrowIfNull((object)content, "Content");
		SecurityChecks.ThrowIfNull((object)contentType, "ContentType");
		PageContentHandler handler = this.pageHandlers[(object)contentType] as PageContentHandler;
		if (handler == null)
		{
			handler = new PageContentHandler();
			this.pageHandlers[(object)contentType] = (object)handler;
		}
		handler.control = control;
		handler.message = content;
		handler.pageKey = contentType;
		handler.placement = placement;
		handler.owner = this;
		handler.pageLicense = this.license;
		handler.showOnce = showOnce;
		Page targetPage = control as Page;
		if (targetPage == null)
			targetPage = this.GetPage();
		if (targetPage == null)
		{
			this.ReportError("352-License was not associated with any web page", (object)this, (Exception)null, ErrorSeverity.Low);
			return false;
		}
		targetPage.Init += new EventHandler(handler.OnPageInitOrLoad);
		targetPage.Load += new EventHandler(handler.OnPageInitOrLoad);
		targetPage.PreRender += new EventHandler(handler.OnPageEvent);
		return true;
	}

	/// <summary>
	/// A non-Control instance falls back to its page, and the result is null outside ASP.NET.
	/// </summary>
	public Control GetControl()
	{
		Control control = this.instance as Control;
		if (control == null)
		{
			Page ownerPage = this.GetPage();
			if (ownerPage != null)
				return (Control)ownerPage;
		}
		return control;
	}

	/// <summary>
	/// Uses reflection to read Page's non-public Context property, first from the instance as a
	/// Page and then from the control's Page. For a WebService it reads the public Context
	/// property. Reflection errors are ignored, HttpContext.Current is the last fallback, and the
	/// result is cached like in GetPage.
	/// </summary>
	public HttpContext GetHttpContext()
	{
		if (this.httpContext != null)
			return this.httpContext;
		if (!ValueConverter.IsAspNetHosted())
			return (HttpContext)null;
		HttpContext context = (HttpContext)null;
		try
		{
			if (this.instance is Control)
			{
				Page ownerPage = this.instance as Page;
				for (int index = 0; index < 2; ++index)
				{
					if (ownerPage != null)
					{
						try
						{
							context = typeof(Page).GetProperty("Context", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty).GetValue((object)ownerPage, (object[])null) as HttpContext;
						}
						catch
						{
						}
						if (context != null)
							return context;
					}
					ownerPage = ((Control)this.instance).Page;
				}
			}
			else if (this.instance is WebService)
			{
				try
				{
					context = typeof(WebService).GetProperty("Context", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty).GetValue(this.instance, (object[])null) as HttpContext;
				}
				catch
				{
				}
				if (context != null)
					return context;
			}
			context = HttpContext.Current;
			return context;
		}
		finally
		{
			this.httpContext = context;
		}
	}

	internal void TrackLicense(SecureLicense license)
	{
		if (this.ownedObjects.Contains((object)license))
			return;
		this.ownedObjects.Add((object)license);
	}

	internal void TrackLicenseFile(LicenseFile file)
	{
		if (this.ownedObjects.Contains((object)file))
			return;
		this.ownedObjects.Add((object)file);
	}

	/// <summary>
	/// A failed caller check or a rejected license clears both the primary and the active license.
	/// Otherwise the license becomes primary, is protected from disposal, and is activated.
	/// </summary>
	internal void BindLicense(SecureLicense license)
	{
		if (!SecurityChecks.IsCalledFromCallingAssembly() || license != null && license.IsRejected)
		{
			this.primaryLicense = (SecureLicense)null;
			this.license = (SecureLicense)null;
		}
		else
		{
			this.primaryLicense = license;
			this.ActivateLicense(license);
		}
	}

	/// <summary>
	/// Activating drops any file binding and the context record, so new records get a new parent. A
	/// non-null license is added once, unsealed, made read-only, and gives its file's theme when
	/// none is set yet.
	/// </summary>
	internal void ActivateLicense(SecureLicense license)
	{
		if (!SecurityChecks.IsCalledFromCallingAssembly() || license != null && license.IsRejected)
		{
			this.license = (SecureLicense)null;
		}
		else
		{
			this.licenseFile = (LicenseFile)null;
			this.boundLicense = (SecureLicense)null;
			this.contextRecord = (ValidationRecord)null;
			this.license = license;

			if (license != null)
			{
				this.licenses.AddUnique(license);
				this.LoadLicenseData((object)license);
				((IChangeNotifier)license).MakeReadOnly();
				if (this.theme == null)
					this.theme = license.LicenseFile.Theme;
			}
		}
	}

	/// <summary>
	/// Looks up the handles only on the first call and returns false when slot 0 stays zero. On
	/// every call, it returns false if the first byte at any non-zero address from slot 2 onward
	/// equals 204.
	/// </summary>
	internal bool LoadNativeHandles()
	{
		if (this.nativeHandles[0] == IntPtr.Zero)
		{
			this.nativeHandles[0] = NativeMethods.a("kernel32");
			this.nativeHandles[1] = NativeMethods.a("Debug");
			if (this.nativeHandles[0] == IntPtr.Zero)
				return false;
			IntPtr hModule = this.nativeHandles[0];
			this.nativeHandles[2] = NativeMethods.a(hModule, "IsDebuggerPresent");
			this.nativeHandles[3] = NativeMethods.a(hModule, "CheckRemoteDebuggerPresent");
		}
		for (int index = 2; index < this.nativeHandles.Length; ++index)
		{
			if (this.nativeHandles[index] != IntPtr.Zero && Marshal.ReadByte(this.nativeHandles[index]) == (byte)204)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Takes its theme from the source's license and sets up the shared form under the context
	/// lock. It shows the form modally only when the form is not visible yet. It returns Cancel
	/// when CanRun is false.
	/// </summary>
	public PanelCommand ShowLimitDialog(LimitSource source, string panelId)
	{
		if (!this.CanRun())
			return PanelCommand.Cancel;
		this.theme = ((Limit)(object)source).License.LicenseFile.Theme;
		LicenseForm licenseForm = this.GetForm();
		lock (this)
		{
			licenseForm.Theme = this.theme;
			licenseForm.ShowPanelById(source, panelId);
		}
		if (!licenseForm.Visible)
			licenseForm.ShowDialog();
		return licenseForm.CurrentResult;
	}

	/// <summary>
	/// The lock keeps a single live form per context, and a new one is made after the old one is
	/// disposed.
	/// </summary>
	private LicenseForm GetForm()
	{
		lock (this)
		{
			if (this.form == null || this.form.IsDisposed)
				this.form = new LicenseForm(this);
			return this.form;
		}
	}

	/// <summary>
	/// Any exception while showing the dialog is caught. It is recorded only when the request
	/// allows copy.
	/// </summary>
	public void ShowValidationDialog(
	  string title,
	  string message,
	  string details,
	  ValidationRecordCollection recordList)
	{
		if (!this.CanRun())
			return;
		LicenseForm licenseForm = this.GetForm();
		try
		{
			licenseForm.Theme = this.theme;
			licenseForm.ShowPanelWithPush((LicensePanelBase)new LicenseValidationDialog(title, message, details, recordList), false);
			licenseForm.ShowDialog();
		}
		catch (Exception ex)
		{
			if (!this.request.GetAllowCopy())
				return;
			this.ReportError("385-Unable to display a dialog", (object)this, ex, ErrorSeverity.High);
		}
	}

	internal void CloseDialog()
	{
		lock (this)
		{
			if (this.form != null && !this.form.IsDisposed)
			{
				this.form.Dispose();
				this.form = (LicenseForm)null;
			}
		}
	}

	/// <summary>
	/// Pushes the panel onto the shared form and blocks in RunPanelAndWait for the panel's command.
	/// </summary>
	internal PanelCommand ShowDialogFor(LicensePanelBase panel)
	{
		if (!this.CanRun())
			return PanelCommand.Cancel;
		LicenseForm licenseForm = this.GetForm();
		licenseForm.Theme = this.theme;
		licenseForm.ShowPanelWithPush(panel, true);
		if (!licenseForm.Visible)
			licenseForm.ShowDialog();
		return licenseForm.RunPanelAndWait();
	}

	public System.Windows.Forms.DialogResult ShowForm(System.Windows.Forms.Form dialog)
	{
		if (!this.CanRun())
			return System.Windows.Forms.DialogResult.None;
		// Shows the dialog inside the live license form when there is one, and on its own
		// otherwise.
		lock (this)
			return this.form == null || this.form.IsDisposed ? dialog.ShowDialog() : this.form.ShowDialogForm(dialog);
	}

	/// <summary>
	/// Always returns Invalid, so callers can write return ReportError(...) on a failure path.
	/// </summary>
	public ValidationResult ReportError(string message, object source, Exception error, ErrorSeverity severity, params object[] args)
	{
		return this.AddRecord(new ValidationRecord(message, source, error, severity, args));
	}

	public ValidationResult ReportError(string message, object source, params object[] args)
	{
		return this.ReportError(message, source, (Exception)null, ErrorSeverity.Normal, args);
	}

	/// <summary>
	/// Marks a validation as pending. The first record triggers EnsureContextRecord, and once a
	/// parent exists each record nests under it instead of going into the top-level list.
	/// </summary>
	public ValidationResult AddRecord(ValidationRecord record)
	{
		this.validating = true;
		this.EnsureContextRecord(record);
		if (this.contextRecord == null)
			this.records.Add(record);
		else
			this.contextRecord.Records.Add(record);
		this.lastRecord = record;
		return ValidationResult.Invalid;
	}

	private void EnsureContextRecord(ValidationRecord record)
	{
		if (this.contextRecord != null)
			return;
		// Takes the active license, or else the record's source when it is a license or a Limit.
		// With no license, no parent is made.
		SecureLicense obj = this.license == null ? record.Source as SecureLicense : this.license;
		if (obj == null && record.Source is Limit)
			obj = ((Limit)record.Source).License;
		if (obj == null)
			return;
		// Embedded licenses give the licensed assembly's name as the argument, while other
		// licenses give their file's location.
		string assemblyName1 = obj.IsEmbedded ? this.licensedType.Assembly.GetName().Name : obj.LicenseFile.Location;
		string assemblyName2 = assemblyName1;
		// The parent is Low severity only for a cached license with no delayed limits, and High in
		// all other cases.
		if (obj._isCached && !this.HasDelayedLimits())
			this.contextRecord = new ValidationRecord("356-License originally retrieved to resolve conflicts", (object)obj, (Exception)null, ErrorSeverity.Low, new object[2]
			{
	(object) obj,
	(object) assemblyName2
			});
		else
			this.contextRecord = new ValidationRecord("356-License originally retrieved to resolve conflicts", (object)obj, (Exception)null, ErrorSeverity.High, new object[2]
			{
	(object) obj,
	(object) assemblyName2
			});
		this.records.Add(this.contextRecord);
	}

	/// <summary>
	/// Reports through ActionDispatcher's current context while holding the shared lock. Nothing
	/// happens when there is no context, or when checkRequest is set and the request does not allow
	/// copy. Either way it returns Invalid.
	/// </summary>
	public static ValidationResult ReportStaticError(string message, object source, Exception error, ErrorSeverity severity, bool checkRequest, params object[] args)
	{
		lock (ActionDispatcher.SyncRoot)
		{
			if (ActionDispatcher.GetCurrentContext() != null && (!checkRequest || ActionDispatcher.GetCurrentContext().GetRequest().GetAllowCopy()))
				ActionDispatcher.GetCurrentContext().ReportError(message, source, error, severity, args);
		}
		return ValidationResult.Invalid;
	}

	public static ValidationResult ReportStaticError(string message, object source, bool checkRequest, params object[] args)
	{
		return LicenseContext.ReportStaticError(message, source, (Exception)null, ErrorSeverity.Normal, checkRequest, args);
	}

	public static ValidationResult ReportStaticRecord(ValidationRecord record, bool checkRequest)
	{
		lock (ActionDispatcher.SyncRoot)
		{
			if (ActionDispatcher.GetCurrentContext() != null && (!checkRequest || ActionDispatcher.GetCurrentContext().GetRequest().GetAllowCopy()))
				ActionDispatcher.GetCurrentContext().AddRecord(record);
		}
		return ValidationResult.Invalid;
	}

	/// <summary>
	/// Starts one thread for the first license that has a ReportUrl, and then stops looking. With
	/// no such license, nothing starts.
	/// </summary>
	internal void StartBackgroundThread()
	{
		foreach (SecureLicense candidate in this.licenses)
		{
			if (candidate.ReportUrl == null)
				continue;
			this.reportUrl = candidate.ReportUrl;
			this.backgroundThread = new Thread(new ThreadStart(this.RunBackgroundReport));
			this.backgroundThread.Start();
			return;
		}
	}

	/// <summary>
	/// Builds a support report from the records and sends it to reportUrl. Every exception is
	/// ignored. Afterwards it disposes the context when nothing else needs it and no form is
	/// visible.
	/// </summary>
	private void RunBackgroundReport()
	{
		try
		{
			string str = ValueConverter.BuildSupportReport(LocalizedText.Format("6W8ŠZ2\u031516ő\u0376źyŹk2ÉŹ\u034E,6\u0354Ă\u0378\u036E,3\u0356đu%\u0378Ôű\u0378â#", new object[0]), this.records, this);
			LicenseValuesDictionary valuesDictionary = new LicenseValuesDictionary();
			valuesDictionary["Hash"] = (object)str;
			valuesDictionary["Mode"] = (object)"0///0/";
			this.ValidationManager.Send("Hash", this.reportUrl, (Limit)null, (SecureLicense)null, valuesDictionary, true);
		}
		catch
		{
		}
		if (this.HasDelayedLimits() || this.HasObservers())
			return;
		if (this.form == null || !this.form.Visible)
			this.Dispose();
	}

	/// <summary>
	/// Registers a worker for each limit id, and a second registration of the same id throws. The
	/// background STA thread is created here but only started by StartDelayedLimits. The context is
	/// also added once to the license's pending list under the shared lock.
	/// </summary>
	internal void RegisterDelayedLimit(DelayedLimit limit)
	{
		SecurityChecks.ThrowIfNull((object)limit, "limit");
		if (this.delayedLimits == null)
			this.delayedLimits = new Hashtable();
		ei worker = this.delayedLimits[(object)limit.Id] as ei;
		if (worker != null)
			throw new SecureLicenseException("003-Limit state is invalid");
		worker = new ei();
		worker.limit = limit;
		worker.owner = this;
		worker.thread = new Thread(new ThreadStart(worker.a));
		worker.thread.IsBackground = true;
		worker.thread.SetApartmentState(ApartmentState.STA);
		this.delayedLimits.Add((object)limit.Id, (object)worker);
		if (limit.License._pendingContexts == null)
			limit.License._pendingContexts = new ArrayList();
		lock (ActionDispatcher.SyncRoot)
		{
			if (!limit.License._pendingContexts.Contains((object)this))
				limit.License._pendingContexts.Add((object)this);
		}
	}

	internal void StartDelayedLimits()
	{
		// Clears the pending-validation flag even when there are no delayed limits.
		this.validating = false;
		if (this.delayedLimits == null)
			return;
		lock (this)
		{
			foreach (ei worker in this.delayedLimits.Values)
				worker.thread.Start();
		}
	}

	/// <summary>
	/// A timeout of -1 waits without limit, any other negative value throws, and 0 skips the wait.
	/// While workers remain, it pulses the shared lock every 10 ms when it can take it without
	/// blocking. A timeout of 25 sleeps three times. Afterwards, every worker except keepRunning is
	/// aborted and the table is cleared.
	/// </summary>
	internal void WaitForDelayedLimits(int timeout, ValidationRecord record, DelayedLimit keepRunning)
	{
		if (!SecurityChecks.IsCalledFromCallingAssembly())
			return;
		SecurityChecks.ThrowIfNull((object)record, "record");
		if (timeout < -1)
			throw new ArgumentOutOfRangeException("timeout", (object)timeout, "007-The value '{0}' is out of range; Timeout value should be -1 or greater than zero");
		if (this.delayedLimits == null || this.delayedLimits.Count <= 0)
			return;
		lock (this)
			this.delayedRunning = true;
		while ((timeout == -1 || timeout > 0) && this.delayedLimits.Count > 0)
		{
			if (Monitor.TryEnter(ActionDispatcher.SyncRoot))
			{
				try
				{
					Monitor.PulseAll(ActionDispatcher.SyncRoot);
				}
				finally
				{
					Monitor.Exit(ActionDispatcher.SyncRoot);
				}
			}
			Thread.Sleep(10);
			if (timeout != -1)
			{
				timeout -= 10;
				if (timeout <= 0)
					break;
			}
		}
		lock (this)
		{
			foreach (ei worker in this.delayedLimits.Values)
			{
				if (worker.limit != keepRunning)
					worker.thread.Abort();
			}
		}
		lock (this)
			this.delayedLimits.Clear();
	}

	/// <summary>
	/// Observers keep the context alive: ReleaseIfIdle and RunBackgroundReport do not dispose it
	/// while any observer remains.
	/// </summary>
	internal void AddObserver(ValidationWorker worker) => this.observers.Add((object)worker);

	internal void RemoveObserver(ValidationWorker worker) => this.observers.Remove((object)worker);

	internal bool ContainsLicense(SecureLicense license) => this.licenses.Contains(license);

	/// <summary>
	/// Copies every license this context saw into the exception and then makes that list read-only.
	/// </summary>
	internal void ApplyNoLicense(NoLicenseException error)
	{
		error.Licenses.AddRange(this.licenses);
		error.Licenses.MakeReadOnly();
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public aX ComputeLicenseStatus(SecureLicense license) => this.ComputeStatus((object)license);

	/// <summary>
	/// Returns Invalid for a missing signature and ForeignKey when the signature's last 24
	/// characters are not this bundle's suffix. Otherwise it serializes the license and checks the
	/// remaining Base64 signature with SHA-1 against the bundle modulus. Any exception gives
	/// Invalid.
	/// </summary>
	internal aX ComputeStatus(object value)
	{
		try
		{
			SecureLicense secureLicense = value as SecureLicense;
			if (secureLicense == null || secureLicense.Signature == null || secureLicense.Signature.Length == 0)
				return aX.Invalid;
			if (!secureLicense.Signature.EndsWith(Convert.ToBase64String(this.signatureSuffix)))
				return aX.ForeignKey;
			byte[] numArray1 = this.SerializeLicense((object)secureLicense);
			byte[] rgbSignature = Convert.FromBase64String(secureLicense.Signature.Substring(0, secureLicense.Signature.Length - 24));
			SHA1Managed oHash = new SHA1Managed();
			using (RSACryptoServiceProvider cryptoServiceProvider = this.CreateRsaProvider(this.publicKeyModulus, true))
				return cryptoServiceProvider.VerifyData(numArray1, (object)oHash, rgbSignature) ? aX.Valid : aX.Invalid;
		}
		catch (Exception ex)
		{
			if (this.GetRequest().GetAllowCopy())
				this.ReportError("385-Unable to display a dialog", (object)this, ex, ErrorSeverity.High);
			return aX.Invalid;
		}
	}

	/// <summary>
	/// When encrypted is true, the modulus is first decrypted with the session key, and that plain
	/// copy is cleared in finally. If the first provider cannot be created, it retries with the
	/// machine key store and rethrows a second failure. The caller owns and disposes the result.
	/// </summary>
	private RSACryptoServiceProvider CreateRsaProvider(byte[] modulus, bool encrypted)
	{
		if (encrypted)
		{
			using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
			{
				rijndaelManaged.IV = new byte[16];
				rijndaelManaged.Key = this.sessionKey;
				modulus = rijndaelManaged.CreateDecryptor().TransformFinalBlock(modulus, 0, modulus.Length);
			}
		}
		try
		{
			RSAParameters parameters = new RSAParameters();
			parameters.Modulus = modulus;
			parameters.Exponent = RsaExponent;
			CspParameters parameters1 = new CspParameters(1, (string)null, (string)null);
			parameters1.KeyNumber = 2;
			parameters1.Flags = CspProviderFlags.UseArchivableKey;
			RSACryptoServiceProvider cryptoServiceProvider1 = (RSACryptoServiceProvider)null;
			try
			{
				cryptoServiceProvider1 = new RSACryptoServiceProvider(384, parameters1);
			}
			catch (Exception ex)
			{
				if (this.GetRequest().GetAllowCopy())
					this.ReportError("385-Unable to display a dialog", (object)this, ex, ErrorSeverity.High);
				try
				{
					parameters1.Flags |= CspProviderFlags.UseMachineKeyStore;
					cryptoServiceProvider1 = new RSACryptoServiceProvider(384, parameters1);
				}
				catch (Exception ex2)
				{
					if (this.GetRequest().GetAllowCopy())
						this.ReportError("385-Unable to display a dialog", (object)this, ex2, ErrorSeverity.High);
					throw;
				}
			}
			// ImportParameters replaces the key created with the 384 size with the given modulus
			// and exponent.
			cryptoServiceProvider1.ImportParameters(parameters);
			return cryptoServiceProvider1;
		}
		finally
		{
			if (encrypted)
				Array.Clear((Array)modulus, 0, modulus.Length);
		}
	}

	/// <summary>
	/// Ignores the first signature byte and verifies the remaining bytes over the line's UTF-8
	/// bytes. It throws SecureLicenseException on a mismatch.
	/// </summary>
	private void VerifyLineSignature(string line, byte[] signature)
	{
		SHA1Managed oHash = new SHA1Managed();
		byte[] rgbSignature = new byte[signature.Length - 1];
		Buffer.BlockCopy((Array)signature, 1, (Array)rgbSignature, 0, rgbSignature.Length);
		using (RSACryptoServiceProvider cryptoServiceProvider = this.CreateRsaProvider(this.publicKeyModulus, true))
		{
			if (!cryptoServiceProvider.VerifyData(Encoding.UTF8.GetBytes(line), (object)oHash, rgbSignature))
				throw new SecureLicenseException("013-The signature for the line is invalid");
		}
	}

	/// <summary>
	/// Unseals the license first, then writes its signed XML as UTF-8 without a byte order mark,
	/// using the decrypted serialization key. ComputeStatus verifies these exact bytes.
	/// </summary>
	internal byte[] SerializeLicense(object value)
	{
		if (!(value is SecureLicense secureLicense))
			return (byte[])null;
		this.LoadLicenseData(value);
		using (MemoryStream memoryStream = new MemoryStream(1024))
		{
			XmlTextWriter xmlTextWriter = new XmlTextWriter((Stream)memoryStream, (Encoding)new UTF8Encoding(false));
			xmlTextWriter.WriteStartDocument();
			byte[] destinationArray = (byte[])null;
			try
			{
				using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
				{
					rijndaelManaged.IV = new byte[16];
					rijndaelManaged.Key = this.sessionKey;
					destinationArray = rijndaelManaged.CreateDecryptor().TransformFinalBlock(this.serializationKey, 0, this.serializationKey.Length);
				}
				secureLicense.WriteSignedXml(xmlTextWriter, 2, destinationArray);
			}
			finally
			{
				Array.Clear((Array)destinationArray, 0, destinationArray.Length);
			}
			xmlTextWriter.Close();
			memoryStream.Flush();
			return memoryStream.ToArray();
		}
	}

	/// <summary>
	/// Returns true when the license ends up unsealed. It returns false for a non-license value,
	/// when there is no session key, when unsealing throws, or when the caller check blocks
	/// unsealing of a sealed license.
	/// </summary>
	internal bool LoadLicenseData(object value)
	{
		if (!(value is SecureLicense secureLicense2))
			return false;
		if (this.sessionKey == null)
			return false;
		try
		{
			if (SecurityChecks.IsCalledFromCallingAssembly() && secureLicense2.IsSealed)
			{
				byte[] destinationArray = (byte[])null;
				try
				{
					using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
					{
						rijndaelManaged.IV = new byte[16];
						rijndaelManaged.Key = this.sessionKey;
						destinationArray = rijndaelManaged.CreateDecryptor().TransformFinalBlock(this.serializationKey, 0, this.serializationKey.Length);
					}
					secureLicense2.Unseal(destinationArray);
				}
				finally
				{
					if (destinationArray != null)
						Array.Clear((Array)destinationArray, 0, destinationArray.Length);
				}
			}
			return !secureLicense2.IsSealed;
		}
		catch (Exception ex)
		{
			if (this.request != null && this.request.GetAllowCopy())
				this.ReportError("385-Unable to display a dialog", (object)this, ex, ErrorSeverity.High);
			return false;
		}
	}

	/// <summary>
	/// Does the reverse of LoadLicenseData and seals an unsealed license with the same decrypted
	/// key.
	/// </summary>
	internal void SaveLicenseData(object value)
	{
		if (!(value is SecureLicense secureLicense))
			return;
		if (SecurityChecks.IsCalledFromCallingAssembly() && !secureLicense.IsSealed)
		{
			byte[] destinationArray = (byte[])null;
			try
			{
				using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
				{
					rijndaelManaged.IV = new byte[16];
					rijndaelManaged.Key = this.sessionKey;
					destinationArray = rijndaelManaged.CreateDecryptor().TransformFinalBlock(this.serializationKey, 0, this.serializationKey.Length);
				}
				secureLicense.Seal(destinationArray);
			}
			finally
			{
				if (destinationArray != null)
					Array.Clear((Array)destinationArray, 0, destinationArray.Length);
			}
		}
	}

	/// <summary>
	/// Grows in steps: 0 goes to 1, then the count rises by 1 up to 60, then by 100 while it is
	/// below 65535, so 60 becomes 160. It stops after passing that bound, since 65460 goes to
	/// 65560. It always returns false.
	/// </summary>
	private bool RecordFailure()
	{
		if (this.failureCount == 0)
			this.failureCount = 1;
		else if (this.failureCount < 60)
			++this.failureCount;
		else if (this.failureCount < (int)ushort.MaxValue)
			this.failureCount += 100;
		this.lastFailure = DateTime.Now;
		return false;
	}

	/// <summary>
	/// Resets the count only after more than two minutes without a failure, and always returns
	/// true.
	/// </summary>
	private bool ResetFailures()
	{
		if ((DateTime.Now - this.lastFailure).TotalMinutes > 2.0)
			this.failureCount = 0;
		return true;
	}

	public bool TryValidate(string limitId, ExtendableLimit2 limit, out int usageValue)
	{
		DateTime resetDate;
		// Fails with a record when the code does not decode. It also fails, with usageValue set to
		// 0, when the reset date is earlier than the current context's expiry date.
		if (!this.DecodeExtensionCode(limitId, limit, out usageValue, out resetDate))
		{
			LicenseContext.ReportStaticError("367-The usage attempt exceeded the limit", (object)limit, false, new object[0]);
			return false;
		}
		if (resetDate != DateTime.MinValue && resetDate < ActionDispatcher.GetCurrentContext().GetExpiryDate())
		{
			LicenseContext.ReportStaticError("367-The usage attempt exceeded the limit", (object)limit, false, new object[0]);
			usageValue = 0;
			return false;
		}
		return true;
	}

	public string ComputeKey(ExtendableLimit2 limit)
	{
		// Takes the larger of the extendable and current values, sets the high bit of the low
		// byte, and XORs the other three bytes with 85. For example, 10 (0A 00 00 00) becomes 8A
		// 55 55 55 before encoding.
		byte[] bytes = BitConverter.GetBytes(Math.Max(limit.ExtendableValue, limit.GetCurrentValue()));
		bytes[0] |= (byte)128;
		byte num = (byte)85;
		bytes[1] ^= num;
		bytes[2] ^= num;
		bytes[3] ^= num;
		return BrowserLauncher.EncodeBytes(bytes, limit.License.U().t());
	}

	/// <summary>
	/// Packs 12 bytes: two from the license hash, two from the machine-profile hash (or -1 when
	/// there is no profile), and eight ticks. These are encrypted under the activation key with a
	/// zero IV, which padding brings to 16 bytes.
	/// </summary>
	public string BuildActivationKey(ActivationLimit limit)
	{
		SecurityChecks.ThrowIfNull((object)limit, "limit");
		int length = BrowserLauncher.ShortHash(limit.License.V());
		long ticks = this.activationTicks;
		if (ticks == 0L)
		{
			this.activationTicks = ActionDispatcher.GetCurrentContext().GetExpiryDate().Ticks;
			ticks = this.activationTicks;
		}
		int num = -1;
		if (limit.MachineProfile != null)
			num = BrowserLauncher.ShortHash(limit.MachineProfile);
		byte[] numArray1 = new byte[12];
		Array.Copy((Array)BitConverter.GetBytes(length), 0, (Array)numArray1, 0, 2);
		Array.Copy((Array)BitConverter.GetBytes(num), 0, (Array)numArray1, 2, 2);
		Array.Copy((Array)BitConverter.GetBytes(ticks), 0, (Array)numArray1, 4, 8);
		using (Rijndael rijndael = new RijndaelManaged())
		{
			rijndael.IV = new byte[16];
			using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
			{
				rijndaelManaged.IV = new byte[16];
				rijndaelManaged.Key = this.sessionKey;
				rijndael.Key = rijndaelManaged.CreateDecryptor().TransformFinalBlock(this.activationKey, 0, this.activationKey.Length);
			}
			numArray1 = rijndael.CreateEncryptor().TransformFinalBlock(numArray1, 0, numArray1.Length);
		}
		// The encoded form is 18 bytes: a leading 63, the 16 ciphertext bytes, and the first
		// ciphertext byte repeated at the end.
		byte[] destinationArray = new byte[18];
		destinationArray[0] = (byte)63;
		Array.Copy((Array)numArray1, 0, (Array)destinationArray, 1, numArray1.Length);
		Array.Copy((Array)numArray1, 0, (Array)destinationArray, 17, 1);
		StringBuilder stringBuilder = new StringBuilder(BrowserLauncher.EncodeBytes(destinationArray, limit.License.U().t(), -1, 0, destinationArray.Length, true));
		// Inserting at 5, 11, 17 and so on places a dash after every five original characters. A
		// prefix is then added in front, with a dash between unless the prefix already contains
		// one.
		for (int index = 5; index < stringBuilder.Length; index += 6)
			stringBuilder.Insert(index, '-');
		if (limit.License.U().f() != null && limit.License.U().f().IndexOf('-') == -1)
			stringBuilder.Insert(0, '-');
		stringBuilder.Insert(0, limit.License.U().f());
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Offers the diagnostics form only when dialogs can run, the call is not silent, and the error
	/// is a network failure. It returns true only when the user closes the form with OK. Errors
	/// while showing it are passed to ErrorReporter.
	/// </summary>
	private bool TryShowConnectionHelp(Exception error, bool silent, string url)
	{
		if (!this.CanRun())
			return false;
		if (!silent && ValueConverter.IsNetworkFailure(error, this))
		{
			try
			{
				using (DiagnosticsForm diagnosticsForm = new DiagnosticsForm(new Uri(url), "805-Unable to connect to licensing server"))
				{
					if (this.ShowForm((System.Windows.Forms.Form)diagnosticsForm) == System.Windows.Forms.DialogResult.OK)
						return true;
				}
			}
			catch (Exception ex)
			{
				ErrorReporter.Report(ex);
			}
		}
		return false;
	}

	/// <summary>
	/// Adds a Low-severity note, binds the file and, when an id is given, the license with that id.
	/// It then marks the file used and returns Valid only when ActionDispatcher.ValidateLicense
	/// returns non-null.
	/// </summary>
	public ValidationResult ApplyLicenseFile(LicenseFile file, string licenseId)
	{
		SecurityChecks.ThrowIfNull((object)file, "file");
		this.ReportError("6709-License file was used to license the product", (object)this.license, (Exception)null, ErrorSeverity.Low);
		this.licenseFile = file;
		this.boundLicense = licenseId == null ? (SecureLicense)null : file.Licenses[licenseId];
		if (this.boundLicense != null)
			this.licenses.Add(this.boundLicense);
		this.licenseFile.MarkUsed(this, false);
		return ActionDispatcher.ValidateLicense(this) == null ? ValidationResult.Invalid : ValidationResult.Valid;
	}

	private byte[] ReverseBytes(byte[] data, LicenseContext context)
	{
		// Reverses the whole array, then reverses its first k bytes, where k is the new last byte
		// modulo (length - 2). For a 10-byte array ending in 23, k is 7. Arrays of two bytes or
		// fewer cause a divide by zero.
		Array.Reverse((Array)data);
		Array.Reverse((Array)data, 0, (int)data[data.Length - 1] % (data.Length - 2));
		return data;
	}

	private byte[] XorWithSerializationKey(byte[] data, LicenseContext context)
	{
		int index1 = 0;
		byte[] rgbKey = context.serializationKey;
		using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
		{
			rijndaelManaged.IV = new byte[16];
			rijndaelManaged.Key = this.sessionKey;
			// Uses this instance's serialization key, decrypted from the session key, and then
			// XORs it over the data in a repeating cycle. For 40 bytes with a 32-byte key, bytes
			// 32 to 39 use key bytes 0 to 7. The key is cleared afterwards.
			rgbKey = rijndaelManaged.CreateDecryptor().TransformFinalBlock(this.serializationKey, 0, this.serializationKey.Length);
		}
		int num1 = 1;
		for (int index2 = 0; index2 < num1; ++index2)
		{
			for (int index3 = 0; index3 < data.Length; ++index3)
			{
				data[index3] ^= rgbKey[index1++];
				if (index1 == rgbKey.Length)
					index1 = 0;
			}
			if (rgbKey.Length % data.Length == 0)
				++index1;
		}
		Array.Clear((Array)rgbKey, 0, rgbKey.Length);
		return data;
	}

	/// <summary>
	/// Decrypts with AES under the serialization key and a zero IV. Padding is checked at
	/// FlushFinalBlock, so a bad length or padding throws there.
	/// </summary>
	private byte[] DecryptWithSerializationKey(byte[] data, LicenseContext context)
	{
		using (MemoryStream memoryStream = new MemoryStream())
		{
			using (Rijndael rijndael = (Rijndael)new RijndaelManaged())
			{
				using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
				{
					rijndaelManaged.IV = new byte[16];
					rijndaelManaged.Key = this.sessionKey;
					rijndael.Key = rijndaelManaged.CreateDecryptor().TransformFinalBlock(this.serializationKey, 0, this.serializationKey.Length);
				}
				rijndael.IV = new byte[16];
				using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, rijndael.CreateDecryptor(), CryptoStreamMode.Write))
				{
					cryptoStream.Write(data, 0, data.Length);
					cryptoStream.Flush();
					cryptoStream.FlushFinalBlock();
					memoryStream.Flush();
					rijndael.Clear();
					cryptoStream.Clear();
				}
				return memoryStream.ToArray();
			}
		}
	}

	/// <summary>
	/// XORs the data with the XOR key over all but the last key byte, so a 32-byte key uses index %
	/// 31. Then the first and last bytes form a two-byte key and the second-to-last byte selects
	/// the start index. Only 0, 1 or 255 (which means 1) keep that index in range.
	/// </summary>
	private byte[] Unscramble(byte[] data, LicenseContext context)
	{
		byte[] rgbKey;
		using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
		{
			rijndaelManaged.IV = new byte[16];
			rijndaelManaged.Key = this.sessionKey;
			rgbKey = rijndaelManaged.CreateDecryptor().TransformFinalBlock(this.xorKey, 0, this.xorKey.Length);
		}
		for (int index = 0; index < data.Length; ++index)
			data[index] ^= rgbKey[index % (rgbKey.Length - 1)];
		Array.Clear((Array)rgbKey, 0, rgbKey.Length);
		byte[] buffer = new byte[2];
		// The output is the data without its first byte and last two bytes. The input therefore
		// needs at least three bytes.
		byte[] dst = new byte[data.Length - 3];
		Array.Copy((Array)data, 1, (Array)dst, 0, dst.Length);
		buffer[1] = data[0];
		buffer[0] = data[data.Length - 1];
		int num = (int)data[data.Length - 2];
		if (num == (int)byte.MaxValue)
			num = buffer.Length - 1;
		// Runs ten passes, XORing the output from end to start with the two key bytes in turn.
		// When the output length is even, the start index moves by one between passes.
		for (int index2 = 0; index2 < 10; ++index2)
		{
			if (num == -1)
				num = buffer.Length - 1;
			for (int index3 = dst.Length - 1; index3 >= 0; --index3)
			{
				dst[index3] ^= buffer[num--];
				if (num == -1)
					num = buffer.Length - 1;
			}
			if ((data.Length - 3) % buffer.Length == 0)
				--num;
		}
		return dst;
	}

	/// <summary>
	/// Decrypts with AES under the activation key and a zero IV. This undoes the encryption done by
	/// BuildActivationKey.
	/// </summary>
	private byte[] DecryptWithActivationKey(byte[] data, LicenseContext context)
	{
		using (Rijndael rijndael = (Rijndael)new RijndaelManaged())
		{
			using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
			{
				rijndaelManaged.IV = new byte[16];
				rijndaelManaged.Key = this.sessionKey;
				rijndael.Key = rijndaelManaged.CreateDecryptor().TransformFinalBlock(this.activationKey, 0, this.activationKey.Length);
			}
			rijndael.IV = new byte[16];
			return rijndael.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
		}
	}

	private sealed partial class PageContentHandler
	{
		public Control control;
		public PanelPlacement placement;
		public string message;
		public string pageKey;
		public SecureLicense pageLicense;
		public LicenseContext owner;
		public bool showOnce;
		/// <summary>
		/// Ensures the message is written at most once for each handler instance.
		/// </summary>
		private bool written;

		/// <summary>
		/// The first PreRender after registration writes the message straight into the response,
		/// and later events do nothing.
		/// </summary>
		public void OnPageEvent(object sender, EventArgs e)
		{
			if (this.written)
				return;
			this.written = true;
			HttpContext httpContext = this.owner.GetHttpContext();
			httpContext.Response.Write(this.message);
		}
	}

	private sealed partial class ei
	{
		public DelayedLimit limit;
		/// <summary>
		/// Created by RegisterDelayedLimit and started by StartDelayedLimits. WaitForDelayedLimits
		/// aborts it unless its limit is the keepRunning one.
		/// </summary>
		public Thread thread;
		public LicenseContext owner;
	}
}
