using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

/// <summary>
/// Windows functions the licensing engine calls: loading modules, system metrics, window
/// messages, file and registry security, the file id of an open file, drive types and special
/// folders. The graphics functions of the forms are in NativeMethods.Gdi.cs.
/// </summary>
internal static partial class NativeMethods
{
	/// <summary>
	/// The kind of a drive, as GetDriveType returns it.
	/// </summary>
	internal enum DriveType : uint
	{
		/// <summary>The type cannot be found.</summary>
		Unknown = 0,
		/// <summary>The root path is not valid.</summary>
		NoRootDirectory = 1,
		/// <summary>A removable drive.</summary>
		Removable = 2,
		/// <summary>A fixed drive.</summary>
		Fixed = 3,
		/// <summary>A network drive.</summary>
		Remote = 4,
		/// <summary>A CD or DVD drive.</summary>
		CDRom = 5,
		/// <summary>A RAM disk.</summary>
		RamDisk = 6
	}

	/// <summary>
	/// The trustee of an access entry (TRUSTEE_W).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct Trustee
	{
		/// <summary>Another trustee for multiple-trustee operations; not used.</summary>
		public IntPtr MultipleTrustee;
		/// <summary>Zero: no multiple trustee.</summary>
		public int MultipleTrusteeOperation;
		/// <summary>How Name is given (0 = SID).</summary>
		public int TrusteeForm;
		/// <summary>The kind of trustee (5 = well-known group).</summary>
		public int TrusteeType;
		/// <summary>The SID or the name.</summary>
		public IntPtr Name;
	}

	/// <summary>
	/// One access entry to set (EXPLICIT_ACCESS_W).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct ExplicitAccess
	{
		/// <summary>The access rights.</summary>
		public int AccessPermissions;
		/// <summary>How the rights are applied (1 = grant).</summary>
		public int AccessMode;
		/// <summary>How the entry is inherited.</summary>
		public int Inheritance;
		/// <summary>Who the entry is for.</summary>
		public Trustee Trustee;
	}

	[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	public static extern IntPtr LoadLibraryEx(string fileName, IntPtr file, uint flags);

	[DllImport("kernel32.dll", SetLastError = true)]
	public static extern int FreeLibrary(IntPtr module);

	[DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetModuleHandleW")]
	private static extern IntPtr GetModuleHandle(string moduleName);

	[DllImport("kernel32.dll", CharSet = CharSet.Ansi, EntryPoint = "GetProcAddress")]
	private static extern IntPtr GetProcAddress(IntPtr module, string procName);

	[DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetDriveTypeW")]
	public static extern DriveType GetDriveType(string rootPath);

	[DllImport("user32.dll")]
	public static extern int GetSystemMetrics(int index);

	[DllImport("user32.dll", CharSet = CharSet.Auto)]
	public static extern IntPtr SendMessage(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);

	[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetNamedSecurityInfoW")]
	public static extern int GetNamedSecurityInfo(string objectName, int objectType, int securityInfo, IntPtr owner, IntPtr group, out IntPtr dacl, IntPtr sacl, out IntPtr securityDescriptor);

	[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "SetNamedSecurityInfoW")]
	public static extern int SetNamedSecurityInfo(string objectName, int objectType, uint securityInfo, IntPtr owner, IntPtr group, IntPtr dacl, IntPtr sacl);

	[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "SetEntriesInAclW")]
	public static extern int SetEntriesInAcl(int count, ref ExplicitAccess entries, IntPtr oldAcl, out IntPtr newAcl);

	[DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "ConvertStringSidToSidW", SetLastError = true)]
	public static extern bool ConvertStringSidToSid(string sid, ref IntPtr sidPointer);

	[DllImport("advapi32.dll", SetLastError = true)]
	public static extern bool DeleteAce(IntPtr acl, int index);

	[DllImport("ntdll.dll")]
	public static extern uint NtFsControlFile(IntPtr file, IntPtr eventHandle, IntPtr apcRoutine, IntPtr apcContext, byte[] ioStatusBlock, uint controlCode, byte[] inputBuffer, uint inputLength, ulong[] outputBuffer, uint outputLength);

	[DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHGetFolderPathW")]
	public static extern int SHGetFolderPath(IntPtr owner, int folder, IntPtr token, int flags, StringBuilder path);

	/// <summary>
	/// The handle of a module already loaded in the process, or zero.
	/// </summary>
	public static IntPtr a(string moduleName)
	{
		return GetModuleHandle(moduleName);
	}

	/// <summary>
	/// The address of an exported function of a module, or zero.
	/// </summary>
	public static IntPtr a(IntPtr module, string procName)
	{
		if(module == IntPtr.Zero) return IntPtr.Zero;
		return GetProcAddress(module, procName);
	}

	/// <summary>
	/// True when the current user is in the Administrators group.
	/// </summary>
	public static bool IsUserAdmin
	{
		get
		{
			try
			{
				WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
				return principal.IsInRole(WindowsBuiltInRole.Administrator);
			}
			catch(Exception)
			{
				return false;
			}
		}
	}
}
