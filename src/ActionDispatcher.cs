/*
 * Locates, validates and caches licenses for a requested type as a component-model license
 * provider, and raises the events around that work. RequestLicense is the hub: off an STA thread
 * it reruns itself on an STA worker. Otherwise, under SyncRoot, it installs a fresh LicenseContext
 * and tries the cache, an explicit license file, a linked license for the calling assembly, files
 * in probed directories and an embedded resource, in that order. Whenever no license results, it
 * throws NoLicenseException after restoring shared state. Validating and validated handlers run
 * inline or on one queued background thread. Cached licenses are disposed at shutdown or released
 * on demand by type or by license.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using DeployLX.Licensing.v3;

[System.Diagnostics.DebuggerStepThrough]internal sealed partial class ActionDispatcher: 
	LicenseProvider {
	/// <summary>
	/// Cache of SecureLicense values keyed by a version-stripped assembly name joined with a type's
	/// full name or with a fixed suffix. FindCachedLicense reads it, and Save2, Release2 and
	/// Invalidate2 remove entries from it.
	/// </summary>
	private static Hashtable _licenses = new Hashtable();
	/// <summary>
	/// Auto-reset signal that wakes PendingActionsProcessor after an enqueue; one Set releases one
	/// wait, and the processor then drains every queued item before it waits again.
	/// </summary>
	private static AutoResetEvent _event = new AutoResetEvent(false);
	private static ValidationEventHandler _validating;
	private static ValidationEventHandler _validated;
	private static ValidationEventHandler _statusReported;
	/// <summary>
	/// Created lazily together with its processor thread on the first ExecuteAsync call, so it
	/// stays null until a queued event is raised.
	/// </summary>
	private static Queue _pendingActions;
	private static DiagnosticsEventHandler _diagnostics;
	/// <summary>
	/// Guards the license search, the license cache, the linked descriptor cache, the registrations
	/// and the lazy creation of shared objects.
	/// </summary>
	public static readonly object SyncRoot = new object();
	public static readonly object StateLock = new object();
	/// <summary>
	/// Holds the context of the request in progress: RequestLicense swaps it in and restores the
	/// previous value in its finally block, and GetCurrentContext creates a default one when none
	/// exists.
	/// </summary>
	private static LicenseContext _globalContext;
	/// <summary>
	/// Keyed by assembly CodeBase; each value is either a Hashtable of linked license XML keyed by
	/// type name, or a bare object marker meaning the resource was already checked and held nothing
	/// usable, so it is not read again.
	/// </summary>
	private static Hashtable _embeddedLinkedDescriptors = new Hashtable();
	/// <summary>
	/// Registrations keyed by assembly full name, a separator and the RegistrationKind name;
	/// RegisterCallback allows one entry per key.
	/// </summary>
	private static Hashtable _linkedTypes = new Hashtable();

	/// <summary>
	/// A synchronized static method locks on the type object, so concurrent add and remove calls
	/// cannot lose a handler while combining delegates; the other Add/Remove pairs follow the same
	/// pattern.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]public static void AddValidating(ValidationEventHandler handler) {
		_validating += handler;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]public static void RemoveValidating(ValidationEventHandler handler) {
		_validating -= handler;
	}
	/// <summary>
	/// With a context, the handlers are queued and run later on the background processor thread
	/// after this method has returned; without one, they run synchronously on the caller's thread
	/// with a null sender.
	/// </summary>
	internal static void RaiseValidating(LicenseContext context, ValidationEventArgs e) {
		if (_validating != null) {
			if (context != null) {
				ExecuteAsync(new QueuedInvocation(context, _validating, new object[]{null, e}));
				return;
			}
			_validating(null, e);
		}
	}
	/// <summary>
	/// Double-checked creation under SyncRoot starts exactly one processor thread; it is a
	/// background thread, so it does not keep the process alive at exit.
	/// </summary>
	private static void ExecuteAsync(QueuedInvocation executionUnit) {
		if (_pendingActions == null) {
			lock (SyncRoot) {
				if (_pendingActions == null) {
					_pendingActions = new Queue();
					Thread thread = new Thread(new ThreadStart(PendingActionsProcessor));
					thread.IsBackground = true;
					thread.Start();
				}
			}
		}
		// Caps the backlog: once more than 1024 invocations are waiting, the next call throws
		// instead of enqueueing. For example, with 1025 waiting the call throws, but with 1024
		// waiting it enqueues a 1025th.
		if (_pendingActions.Count > 1024) throw new SecureLicenseException(StringDecoder.Decode("ᒮᓈᒿᓊᓕᓒᓍᓊᓝᓒᓘᓗᒸᓟᓎᓛᓏᓕᓘᓠ"));
		_pendingActions.Enqueue(executionUnit);
		// Signalled only after the enqueue, so the woken processor always finds the new item.
		_event.Set();
	}
	[MethodImpl(MethodImplOptions.Synchronized)]public static void AddValidated(ValidationEventHandler handler) {
		_validated += handler;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]public static void RemoveValidated(ValidationEventHandler handler) {
		_validated -= handler;
	}
	/// <summary>
	/// Same queued-or-inline rule as RaiseValidating, applied to the validated handlers.
	/// </summary>
	internal static void RaiseValidated(LicenseContext context, ValidationEventArgs e) {
		if (_validated != null) {
			if (context != null) {
				ExecuteAsync(new QueuedInvocation(context, _validated, new object[]{null, e}));
				return;
			}
			_validated(null, e);
		}
	}
	[MethodImpl(MethodImplOptions.Synchronized)]public static void AddStatusReported(ValidationEventHandler handler) {
		_statusReported += handler;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]public static void RemoveStatusReported(ValidationEventHandler handler) {
		_statusReported -= handler;
	}
	/// <summary>
	/// Unlike the validating and validated events, status reports always run synchronously on the
	/// caller's thread.
	/// </summary>
	internal static void RaiseStatusReported(ValidationEventArgs e) {
		if (_statusReported != null) _statusReported(null, e);
	}
	/// <summary>
	/// Loops for the life of the process: it waits with no timeout, then empties the queue
	/// completely, so several enqueues that collapse into one signal are all handled. Each item's
	/// delegate is invoked with its stored arguments, and the Context field is not read here.
	/// </summary>
	private static void PendingActionsProcessor() {
		while (true) {
			_event.WaitOne(-1, true);
			while (_pendingActions.Count > 0) {
				QueuedInvocation unit = (QueuedInvocation) _pendingActions.Dequeue();
				unit.Target.DynamicInvoke(unit.Arguments);
			}
		}
	}
	[MethodImpl(MethodImplOptions.Synchronized)]public static void AddDiagnostics(DiagnosticsEventHandler handler) {
		_diagnostics += handler;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]public static void RemoveDiagnostics(DiagnosticsEventHandler handler) {
		_diagnostics -= handler;
	}
	/// <summary>
	/// Runs synchronously; RequestLicense also checks whether this event has listeners to decide
	/// how it prepares the context.
	/// </summary>
	internal static void RaiseDiagnostics(PanelAction action) {
		if (_diagnostics != null) _diagnostics(null, action);
	}
	private ActionDispatcher() {}
	/// <summary>
	/// Hooks process exit, domain unload and WinForms application exit to one handler, so cached
	/// licenses are disposed whichever event fires first; later calls find the cache already
	/// emptied by Save2.
	/// </summary>
	static ActionDispatcher() {
		AppDomain.CurrentDomain.ProcessExit += new EventHandler(AppDomain_ProcessExit);
		AppDomain.CurrentDomain.DomainUnload += new EventHandler(AppDomain_ProcessExit);
		System.Windows.Forms.Application.ApplicationExit += new EventHandler(AppDomain_ProcessExit);
	}
	private static void AppDomain_ProcessExit(object sender, EventArgs e) {
		DisposeCachedLicenses();
	}
	/// <summary>
	/// True when any validating handler can still be called: a static handler (null Target with a
	/// Method) counts at once, and an instance handler counts when its target is non-null. A
	/// WeakReference target counts only while it is alive and its Target is non-null. For example,
	/// a single handler whose WeakReference target has been collected gives false.
	/// </summary>
	public static bool CanNotify {
		get {
			if (_validating == null) return false;
			Delegate[] list = _validating.GetInvocationList();
			object obj;
			WeakReference reference;
			foreach (Delegate nextTarget in list) {
				if (nextTarget.Target == null) {
					if (nextTarget.Method != null) return true;
					continue;
				}
				obj = nextTarget.Target;
				reference = obj as WeakReference;
				if (reference != null) {
					if (!reference.IsAlive) continue;
					obj = reference.Target;
				}
				if (obj != null) return true;
			}
			return false;
		}
	}
	/// <summary>
	/// Double-checked lazy creation of a default context; during a request it instead returns that
	/// request's context, because RequestLicense assigns _globalContext.
	/// </summary>
	public static LicenseContext GetCurrentContext() {
		if (_globalContext == null) {
			lock (SyncRoot) {
				if (_globalContext == null) _globalContext = new LicenseContext(LicenseManager.CurrentContext, null, null, null);
			}
		}
		return _globalContext;
	}
	/// <summary>
	/// Public entry with no component-model context, so the private overload falls back to
	/// LicenseManager.CurrentContext.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]public static SecureLicense RequestLicense(object instance, Type providerType, LicenseRequest requestInfo) {
		return ActionDispatcher.RequestLicense(instance, providerType, requestInfo, null);
	}
	[System.Diagnostics.DebuggerStepThrough]private static SecureLicense RequestLicense(object instance, Type providerType, LicenseRequest requestInfo, System.ComponentModel.LicenseContext context) {
		// At least one of instance and providerType is required; the type defaults to the
		// instance's runtime type.
		if (instance == null && providerType == null) throw new ArgumentNullException(StringDecoder.Decode("ᓒᓗᓜᓝᓊᓗᓌᓎ"));
		if (providerType == null) providerType = instance.GetType();
		// In an interactive, non-web process on a non-STA thread, the whole request reruns on an
		// STA worker, so UI shown later in the request, such as the validation dialog, runs in
		// STA. The worker re-enters this method on an STA thread, so it does not hand off again,
		// and its error is rethrown on the calling thread.
		if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA && !ValueConverter.IsNonInteractiveProcess() && !ValueConverter.IsWebHostingEnvironment()) {
			LicenseRequestWorker thread = new LicenseRequestWorker(instance, providerType, requestInfo, context);
			thread.Run();
			if (thread.GetError() != null) throw thread.GetError();
			return thread.GetLicense();
		}

		SecureLicense license = null;
		// The whole search holds SyncRoot, so license requests are handled one at a time, and the
		// state swapped below is not seen half-changed by another request.
		lock (SyncRoot) {
			ArrayList licenseExceptionAttributes = new ArrayList();
			LicenseContext previousContext = null, licenseContext = null;
			NoLicenseException noLicense = null;
			CultureInfo currentCulture = null;
			try {
				try {
					if (requestInfo != null) requestInfo.Seal();
					// The UI culture captured here is put back in the finally block through
					// SetUiCultureNear.
					currentCulture = ValueConverter.GetBrowserUiCulture();
					licenseContext = new LicenseContext(context == null ? LicenseManager.CurrentContext : context, providerType, instance, requestInfo);
					// The previous global context is kept so the finally block can restore it
					// after this request's context has been installed for the search.
					previousContext = _globalContext;
					_globalContext = licenseContext;
					LicenseContext.SetCurrent(licenseContext);
					licenseContext.SetPrepared(_diagnostics != null);
					ErrorReporter.SetTraceEnabled(licenseContext.GetRequest().GetAllowCopy());

					// Cache first; a hit, or a null result while the context is busy, returns
					// early, and a null result still goes through the finally block, which throws
					// NoLicenseException.
					license = FindCachedLicense(licenseContext);
					if (license != null || licenseContext.IsBusy()) return license;

					// The explicit file is searched twice: the first pass sets entries aside in
					// licenseExceptionAttributes, and only when it finds nothing does a second
					// pass, with the flag set, run over the entries set aside.
					if (licenseContext.GetRequest().GetLicenseFile() != null) {
						license = CompleteValidation(licenseContext, FindValidLicense(licenseContext, licenseContext.GetRequest().GetLicenseFile().Licenses, false, licenseExceptionAttributes));
						if (license == null && licenseExceptionAttributes.Count > 0) {
							license = CompleteValidation(licenseContext, FindValidLicense(licenseContext, licenseExceptionAttributes, true, null));
						}
					}
					if (license != null || licenseContext.IsBusy()) return license;

					// An offline request skips linked, probed and embedded sources entirely and
					// only records an error, so the finally block then throws NoLicenseException.
					if (licenseContext.GetRequest().GetOffline()) {
						licenseContext.ReportError(StringDecoder.Decode("ᒮᓈᒷᓘᒵᓒᓌᓎᓗᓜᓎᓜᒯᓘᓞᓗᓍ"), null, null, ErrorSeverity.Normal, new object[]{LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒬᓞᓛᓛᓎᓗᓝᒪᓜᓜᓎᓖᓋᓕᓢ"), new object[0])});
					}
					else {
						// Tries a license linked to the calling assembly before touching the file
						// system.
						if (license == null) license = CompleteValidation(licenseContext, FindLinkedLicense(licenseContext, licenseExceptionAttributes));
						if (license == null) {
							// Directories are tried in FindProbePaths order, and the first valid
							// license stops both the file loop and the directory loop.
							StringCollection directories = FindProbePaths(instance, providerType, licenseContext);
							foreach (string directory in directories) {
								StringCollection filenames = null;
								try {
									// A directory that cannot be listed is reported at low
									// severity and skipped, so one unreadable path does not end
									// the search.
									filenames = GetLicenseFiles(directory);
								}
								catch (Exception ex) {
									licenseContext.ReportError(StringDecoder.Decode("ᒮᓈᒲᓗᓟᓊᓕᓒᓍᒼᓎᓊᓛᓌᓑᒹᓊᓝᓑ"), directory, ex, ErrorSeverity.Low, new object[]{directory});
									continue;
								}
								if (filenames.Count == 0) {
									licenseContext.ReportError(StringDecoder.Decode("ᒮᓈᒷᓘᒵᓒᓌᓎᓗᓜᓎᓜᒯᓘᓞᓗᓍ"), directory, null, ErrorSeverity.Low, new object[]{directory});
								}
								else {
									foreach (string filename in filenames) {
										LicenseFile licenseFile = null;
										try {
											// Each file is loaded and searched on its own; a
											// failure is reported and the file disposed, and the
											// loop moves on to the next file.
											licenseFile = new LicenseFile(filename);
											license = CompleteValidation(licenseContext, FindValidLicense(licenseContext, licenseFile.Licenses, false, licenseExceptionAttributes));
											if (license != null) break;
										}
										catch (Exception e) {
											bool exceptionKey = false;
											bool codeKey = false;
											// The walk starts at the inner exception, so only
											// wrapped SecureLicenseException keys choose the
											// report. The first key raises the report to normal
											// severity, the second picks a separate message and
											// takes precedence over the first, and with neither
											// the report stays at low severity.
											for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException) {
												SecureLicenseException secureException = inner as SecureLicenseException;
												if (secureException == null) continue;
												if (secureException.Key == StringDecoder.Decode("ᒮᓈᒲᓗᓟᓊᓕᓒᓍᒵᓒᓌᓎᓗᓜᓎᒯᓒᓕᓎ")) {
													exceptionKey = true;
												}
												else if (secureException.Key == StringDecoder.Decode("ᒮᓈᒲᓗᓟᓊᓕᓒᓍᒿᓎᓛᓜᓒᓘᓗ")) {
													codeKey = true;
												}
											}
											if (codeKey) licenseContext.ReportError(StringDecoder.Decode("ᒮᓈᒸᓕᓍᒿᓎᓛᓜᓒᓘᓗ"), filename, null, ErrorSeverity.Normal, new object[]{filename});
											else if (exceptionKey) licenseContext.ReportError(StringDecoder.Decode("ᒮᓈᒮᓛᓛᓘᓛᒵᓘᓊᓍᓒᓗᓐᒵᓒᓌᓎᓗᓜᓎᒯᓒᓕᓎ"), filename, e, ErrorSeverity.Normal, new object[]{filename});
											else licenseContext.ReportError(StringDecoder.Decode("ᒮᓈᒮᓛᓛᓘᓛᒵᓘᓊᓍᓒᓗᓐᒵᓒᓌᓎᓗᓜᓎᒯᓒᓕᓎ"), filename, e, ErrorSeverity.Low, new object[]{filename});
											if (licenseFile != null) licenseFile.Dispose();
										}
									}
									if (license != null) break;
								}
							}
						}
						if (license == null) {
							// Falls back to a license file embedded as a resource in the
							// provider's assembly; when none exists, an error is recorded instead.
							LicenseFile embeddedFile = LoadLicenseFile(providerType);
							if (embeddedFile != null) license = CompleteValidation(licenseContext, FindValidLicense(licenseContext, embeddedFile.Licenses, false, licenseExceptionAttributes));
							else licenseContext.ReportError(StringDecoder.Decode("ᒮᓈᒷᓘᒵᓒᓌᓎᓗᓜᓎᓜᒯᓘᓞᓗᓍ"), null, null, ErrorSeverity.Normal, new object[]{LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒬᓞᓛᓛᓎᓗᓝᒪᓜᓜᓎᓖᓋᓕᓢ"), new object[0])});
						}
						// Last resort: a second-pass search over every entry set aside by all
						// earlier sources.
						if (license == null) license = CompleteValidation(licenseContext, FindValidLicense(licenseContext, licenseExceptionAttributes, true, null));
					}
					return license;
				}
				catch (Exception ex) {
					license = null;
					if (licenseContext != null) {
						licenseContext.GetRecords().Clear();
						licenseContext.ReportError(StringDecoder.Decode("ᒮᓈᒾᓗᓎᓡᓙᓎᓌᓝᓎᓍᒿᓊᓕᓒᓍᓊᓝᓎ"), null, ex, ErrorSeverity.High, new object[0]);
					}
					else throw;
				}
			}
			finally {
				if (licenseContext != null) {
					if (license == null) {
						// A failed request records a low-severity note when the context is still
						// busy.
						if (licenseContext.IsBusy()) licenseContext.ReportError(StringDecoder.Decode("ᒮᓈᒼᓝᓘᓙᓙᓎᓍᒵᓘᓘᓔᓒᓗᓐ"), null, null, ErrorSeverity.Low, new object[0]);

						// A failure to start the background thread is ignored, so the dialog and
						// cleanup below still run.
						try {
							licenseContext.StartBackgroundThread();
						}
						catch {}

						// The activation dialog is offered only when the context is unregistered,
						// the request asks for activation and the context can run. It receives the
						// grace flag and license key, and dialog failures are swallowed.
						if (!licenseContext.IsRegistered() && licenseContext.GetRequest().GetActivation() && licenseContext.CanRun()) {
							try {
								object[] args = new object[]{licenseContext.GetRequest().GetAllowGrace(), licenseContext.GetRequest().GetLicenseKey()};
								licenseContext.ShowValidationDialog(StringDecoder.Decode("ᒌᒾᒲᓈᒵᓒᓌᓎᓗᓜᓎᒷᓘᓝᒯᓘᓞᓗᓍᒽᓒᓝᓕᓎ"), StringDecoder.Decode("ᒌᒾᒲᓈᒵᓒᓌᓎᓗᓜᓎᒷᓘᓝᒯᓘᓞᓗᓍᒼᓞᓋᒽᓒᓝᓕᓎ"), LocalizedText.Format(StringDecoder.Decode("ᒮᓈᒷᓘᒵᓒᓌᓎᓗᓜᓎ"), args), licenseContext.GetRecords());
							}
							catch {}
						}
					}

					// The same request flag that enabled tracing at the start adds a notice here:
					// web hosts get it through a registered page handler, and other interactive
					// processes get an ErrorReporter report unless a debugger is attached.
					if (licenseContext.GetRequest().GetAllowCopy()) {
						if (ValueConverter.IsWebHostingEnvironment()) {
							licenseContext.RegisterPageHandlers(string.Concat(StringDecoder.Decode("ᒥᓍᓒᓟᒉᓜᓝᓢᓕᓎᒦᒋᓋᓊᓌᓔᓐᓛᓘᓞᓗᓍᒖᓌᓘᓕᓘᓛᒣᓢᓎᓕᓕᓘᓠᒤᓌᓘᓕᓘᓛᒣᓋᓕᓊᓌᓔᒤᓙᓊᓍᓍᓒᓗᓐᒣᒉᒞᓙᓡᒤᒉᓏᓘᓗᓝᒣᒉᓋᓘᓕᓍᒉᒚᒙᓙᓝᒉᒽᓊᓑᓘᓖᓊᒋᒧ"), LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒾᓜᓒᓗᓐᒭᓎᓟᓎᓕᓘᓙᓎᓛᒶᓘᓍᓎ"), new object[0]), StringDecoder.Decode("ᒥᒘᓍᓒᓟᒧ")), StringDecoder.Decode("ᒭᒵᓁᓈᒭᓎᓟᓎᓕᓘᓙᓎᓛᒶᓘᓍᓎ"), null, PanelPlacement.Default, false);
						}
						else if (!ValueConverter.IsNonInteractiveProcess() && !Debugger.IsAttached) {
							ErrorReporter.ShowReport(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒾᓜᓒᓗᓐᒭᓎᓟᓎᓕᓘᓙᓎᓛᒶᓘᓍᓎ"), new object[0]), null);
						}
					}

					// The exception takes the context's licenses before the release clears them.
					if (license == null) noLicense = new NoLicenseException(licenseContext);
					try {
						// Release failures are swallowed so the restoration of shared state below
						// always runs.
						licenseContext.ReleaseIfIdle();
					}
					catch {}
				}
				// Shared state is restored before anything is thrown, so a failed request leaves
				// the previous global context, the UI culture and the current context as they
				// were.
				_globalContext = previousContext;
				if (currentCulture != null) {
					try {
						ValueConverter.SetUiCultureNear(currentCulture);
					}
					catch {}
				}
				LicenseContext.SetCurrent(null);
				// The exception is thrown last, after cleanup; in the rethrow path the context is
				// null, so no NoLicenseException replaces the original error.
				if (noLicense != null) throw noLicense;
			}
			return license;
		}
	}
	/// <summary>
	/// The order of the returned paths is the search order in RequestLicense. It runs through
	/// request domains, the AppDomain license file's folder, designer project folders found by
	/// reflection, design-time assembly folders, the provider and entry assembly folders, AppDomain
	/// base and private bin paths, and the proxy configuration file path. AddProbePath drops
	/// duplicates, so each directory keeps its first position.
	/// </summary>
	private static StringCollection FindProbePaths(object instance, Type providerType, LicenseContext context) {
		StringCollection paths = new StringCollection();
		// A null context falls back to the shared one from GetCurrentContext.
		if (context == null) context = GetCurrentContext();
		if (context.GetRequest().GetDomains() != null && context.GetRequest().GetDomains().Length > 0) {
			foreach (string path in context.GetRequest().GetDomains())
				AddProbePath(paths, path);
		}
		if (AppDomain.CurrentDomain.SetupInformation.LicenseFile != null) {
			AddProbePath(paths, Path.GetDirectoryName(AppDomain.CurrentDomain.SetupInformation.LicenseFile));
		}
		object project = null;
		string projectFile = null;
		string outputPath = null;
		string workingDirectory = null;
		// All designer and project probing uses late-bound reflection inside one try, so a missing
		// member ends this part quietly while paths already added are kept.
		try {
			object designerService = context.GetService(Type.GetType(StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖᒗᓀᓎᓋᒗᒾᒲᒗᒭᓎᓜᓒᓐᓗᒗᒲᓀᓎᓋᒪᓙᓙᓕᓒᓌᓊᓝᓒᓘᓗᒕᒼᓢᓜᓝᓎᓖᒗᒭᓎᓜᓒᓐᓗ")));
			if (designerService != null) {
				object designerHost = designerService.GetType().InvokeMember(StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖᒗᓀᓎᓋᒗᒾᒲᒗᒭᓎᓜᓒᓐᓗᒗᒲᓀᓎᓋᒪᓙᓙᓕᓒᓌᓊᓝᓒᓘᓗᒗᒻᓘᓘᓝᒹᓛᓘᓓᓎᓌᓝᒲᓝᓎᓖ"), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty, null, designerService, null);
				if (designerHost != null) {
					string path = designerHost.GetType().InvokeMember(StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖᒗᓀᓎᓋᒗᒾᒲᒗᒭᓎᓜᓒᓐᓗᒗᒲᒹᓛᓘᓓᓎᓌᓝᒲᓝᓎᓖᒗᓐᓎᓝᓈᒹᓑᓢᓜᓒᓌᓊᓕᒹᓊᓝᓑ"), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, designerHost, null) as string;
					AddProbePath(paths, path);
					AddProbePath(paths, Path.Combine(path, StringDecoder.Decode("ᒫᓒᓗ")));
				}
			}
			object resolutionService = context.GetService(typeof(ITypeResolutionService));
			if (resolutionService != null) {
				if (resolutionService.GetType().Name.EndsWith(StringDecoder.Decode("ᒪᓐᓐᓛᓎᓐᓊᓝᓎᒽᓢᓙᓎᒻᓎᓜᓘᓕᓞᓝᓒᓘᓗᒼᓎᓛᓟᓒᓌᓎ"))) {
					resolutionService = resolutionService.GetType().InvokeMember(StringDecoder.Decode("ᓈᓋᓊᓜᓎᒻᓎᓜᓘᓕᓟᓎᓛ"), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null, resolutionService, new object[0]);
				}
				try {
					project = resolutionService.GetType().InvokeMember(StringDecoder.Decode("ᒹᓛᓘᓓᓎᓌᓝ"), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty, null, resolutionService, new object[0]);
				}
				catch {}
				// The project file, output path and working directory are read through a chain of
				// reflective property calls; outputPath and workingDirectory are used below
				// relative to the project file's folder.
				if (project != null) {
					projectFile = project.GetType().InvokeMember(StringDecoder.Decode("ᒯᓞᓕᓕᒷᓊᓖᓎ"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, project, new object[0]) as string;
					object configurationManager = project.GetType().InvokeMember(StringDecoder.Decode("ᒬᓘᓗᓏᓒᓐᓞᓛᓊᓝᓒᓘᓗᒶᓊᓗᓊᓐᓎᓛ"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, project, new object[0]);
					if (configurationManager != null) {
						object activeConfiguration = configurationManager.GetType().InvokeMember(StringDecoder.Decode("ᒪᓌᓝᓒᓟᓎᒬᓘᓗᓏᓒᓐᓞᓛᓊᓝᓒᓘᓗ"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, configurationManager, new object[0]);
						if (activeConfiguration != null) {
							object properties = activeConfiguration.GetType().InvokeMember(StringDecoder.Decode("ᒹᓛᓘᓙᓎᓛᓝᓒᓎᓜ"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, activeConfiguration, new object[0]);
							if (properties != null) {
								object property = properties.GetType().InvokeMember(StringDecoder.Decode("ᒲᓝᓎᓖ"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, properties, new object[]{StringDecoder.Decode("ᒸᓞᓝᓙᓞᓝᒹᓊᓝᓑ")});
								if (property != null) {
									outputPath = property.GetType().InvokeMember(StringDecoder.Decode("ᒿᓊᓕᓞᓎ"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, property, new object[0]) as string;
								}
								property = properties.GetType().InvokeMember(StringDecoder.Decode("ᒲᓝᓎᓖ"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, properties, new object[]{StringDecoder.Decode("ᒼᓝᓊᓛᓝᓀᓘᓛᓔᓒᓗᓐᒭᓒᓛᓎᓌᓝᓘᓛᓢ")});
								if (property != null) {
									workingDirectory = property.GetType().InvokeMember(StringDecoder.Decode("ᒿᓊᓕᓞᓎ"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, property, new object[0]) as string;
								}
							}
						}
					}
				}
			}
			if (projectFile != null) {
				AddProbePath(paths, Path.GetDirectoryName(projectFile));
				AddProbePath(paths, Path.Combine(Path.GetDirectoryName(projectFile), StringDecoder.Decode("ᓋᓒᓗᓅ")));
				if (outputPath != null && outputPath.Length > 0) {
					AddProbePath(paths, Path.Combine(Path.GetDirectoryName(projectFile), outputPath));
				}
				if (workingDirectory != null && workingDirectory.Length > 0) {
					AddProbePath(paths, Path.Combine(Path.GetDirectoryName(projectFile), workingDirectory));
				}
			}
		}
		catch (Exception) {}

		// At design time, the type resolution service gives the on-disk folders of the provider,
		// entry and calling assemblies.
		if (context != null && context.UsageMode == LicenseUsageMode.Designtime) {
			ITypeResolutionService typeResolutionService = context.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
			if (typeResolutionService != null) {
				AddProbePath(paths, Path.GetDirectoryName(typeResolutionService.GetPathOfAssembly(providerType.Assembly.GetName())));
				if (Assembly.GetEntryAssembly() != null) AddProbePath(paths, Path.GetDirectoryName(typeResolutionService.GetPathOfAssembly(Assembly.GetEntryAssembly().GetName())));
				if (Assembly.GetCallingAssembly() != null) AddProbePath(paths, Path.GetDirectoryName(typeResolutionService.GetPathOfAssembly(Assembly.GetCallingAssembly().GetName())));
			}
		}
		// A dynamic AssemblyBuilder is skipped because it has no file location to take a folder
		// from.
		if (providerType != null && !(providerType.Assembly is AssemblyBuilder)) AddProbePath(paths, Path.GetDirectoryName(new Uri(providerType.Assembly.CodeBase).LocalPath));
		if (Assembly.GetEntryAssembly() != null) AddProbePath(paths, Path.GetDirectoryName(new Uri(Assembly.GetEntryAssembly().CodeBase).LocalPath));

		AppDomain domain = AppDomain.CurrentDomain;
		AddProbePath(paths, domain.BaseDirectory);
		AddProbePath(paths, domain.RelativeSearchPath);
		AddProbePath(paths, domain.SetupInformation.ApplicationBase);
		if (domain.SetupInformation.PrivateBinPath != null) {
			// PrivateBinPath is a semicolon-separated list; each trimmed entry is added, and
			// AddProbePath resolves relative entries against BaseDirectory.
			foreach (string path in domain.SetupInformation.PrivateBinPath.Split(';')) {
				AddProbePath(paths, path.Trim());
			}
		}
		if (domain.SetupInformation.PrivateBinPathProbe != null) {
			foreach (string path in domain.SetupInformation.PrivateBinPathProbe.Split(';')) {
				AddProbePath(paths, path.Trim());
			}
		}
		AddProbePath(paths, ProxySettings.FileConfigFilePath);
		return paths;
	}
	private static void AddProbePath(StringCollection paths, string probePath) {
		// Null, blank and wildcard paths are ignored outright.
		if (probePath == null || probePath.Trim().Length == 0 || probePath.IndexOf('*') > -1) return;
		try {
			string temporaryDirectory = Path.GetTempPath();
			// Paths under the temporary directory are excluded by a case-insensitive prefix
			// comparison.
			if (string.Compare(probePath, 0, temporaryDirectory, 0, temporaryDirectory.Length, true) == 0) return;
			// Path.Combine returns probePath unchanged when it is rooted, so only relative paths
			// end up under the application base directory.
			string probePathMapped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, probePath);
			if (probePath.StartsWith(StringDecoder.Decode("ᓏᓒᓕᓎᒣ"))) {
				int offset = probePath.IndexOf(StringDecoder.Decode("ᒘ"));
				if (offset == -1) offset = probePath.IndexOf(StringDecoder.Decode("ᓅ"));
				if (probePath.Length > 1) {
					if (probePath[offset + 1] == '/' || probePath[offset + 1] == '\\') offset++;
				}
				probePathMapped = probePath.Substring(offset + 1);
			}
			// Separators are normalized and one trailing separator is trimmed, so equal folders
			// compare alike. For example, "C:\App\" and "c:\app" end up as one entry after
			// GetFullPath and the case-insensitive comparison.
			if (probePathMapped.IndexOf(Path.AltDirectorySeparatorChar) > -1) {
				probePathMapped = probePathMapped.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
			}
			if (probePathMapped.EndsWith(new string(Path.DirectorySeparatorChar, 1))) {
				probePathMapped = probePathMapped.Substring(0, probePathMapped.Length - 1);
			}
			// Only existing directories are kept, and any failure while mapping the path drops it
			// silently.
			if (!Directory.Exists(probePathMapped)) return;
			probePathMapped = Path.GetFullPath(probePathMapped);
			foreach (string path in paths) {
				if (string.Compare(path, probePathMapped, true, CultureInfo.InvariantCulture) == 0) return;
			}
			paths.Add(probePathMapped);
		}
		catch {}
	}
	/// <summary>
	/// Builds the ordered candidate list for a directory: files matching the pattern, with a cached
	/// copy used wherever one exists. Entries from isolated storage for a stored directory are put
	/// at the front with a prefix and replace any matching plain entry. At the end, only names with
	/// one of two accepted endings are kept.
	/// </summary>
	private static StringCollection GetLicenseFiles(string directory) {
		StringCollection path = new StringCollection();
		path.AddRange(Directory.GetFiles(directory, StringDecoder.Decode("ᒓᒗᒵᒲᒬ")));
		for (int i = 0; i < path.Count; i++) {
			string file = path[i];
			string target = LicenseFile.GetCachePath(file);
			if (File.Exists(target)) path[i] = target;
		}
		try {
			// Isolated-storage failures are ignored, so the on-disk list is still returned.
			using (IsolatedStorageFile store = LicenseFile.GetUserStore()) {
				string targetDirectory = Path.Combine(LicenseFile.ToDirectoryKey(Path.GetDirectoryName(directory)), StringDecoder.Decode("ᒓᒗᒵᒲᒬ"));
				if (LicenseFile.IsStoredDirectory(Path.GetDirectoryName(directory))) {
					foreach (string file in store.GetFileNames(targetDirectory)) {
						string tempPath = Path.Combine(directory, file);
						if (path.Contains(tempPath)) path.Remove(tempPath);
						// Each stored entry is inserted at index 0, so stored files are tried
						// before disk files, in reverse of the order the store lists them.
						path.Insert(0, StringDecoder.Decode("ᓒᓜᓘᓕᓊᓝᓎᓍᒣ") + tempPath);
					}
				}
			}
		}
		catch {}

		for (int index = 0; index < path.Count; index++) {
			string fileName = path[index].ToLower(CultureInfo.InvariantCulture);
			if (!fileName.EndsWith(StringDecoder.Decode("ᒗᓕᓒᓌ")) && !fileName.EndsWith(StringDecoder.Decode("ᒗᓕᓒᓌᒗᓡᓖᓕ"))) {
				path.RemoveAt(index);
				// Stepping the index back after RemoveAt keeps the element that shifts into the
				// freed slot from being skipped.
				index--;
			}
		}
		return path;
	}
	/// <summary>
	/// The status code works as a retry counter: each resolution adds one, and a value above 5
	/// throws, so at most five resolutions run per context (the sixth sees 6 and throws). A context
	/// with neither a bound license nor a file validates by type, a bound license is validated
	/// directly, and otherwise the file is searched in two passes and the hit is marked used.
	/// </summary>
	private static SecureLicense ResolveLicense(LicenseContext licenseContext) {
		licenseContext.SetStatusCode(licenseContext.GetStatusCode() + 1);
		if (licenseContext.GetStatusCode() > 5) throw new SecureLicenseException(StringDecoder.Decode("ᒮᓈᒻᓎᓝᓛᓒᓎᓍᒽᓘᓘᒶᓊᓗᓢᒽᓒᓖᓎᓜ"));
		licenseContext.GetValues().Remove(StringDecoder.Decode("ᒽᓛᓒᓎᓍᒵᓒᓌᓎᓗᓜᓎᒯᓒᓕᓎᓜ"));
		if (licenseContext.boundLicense == null && licenseContext.licenseFile == null) {
			return ValidateForType(licenseContext.GetLicensedType(), licenseContext);
		}
		if (licenseContext.boundLicense != null) return ValidateBound(licenseContext.boundLicense, licenseContext);
		ArrayList licenseExceptionAttributes = new ArrayList();
		SecureLicense secureLicense;
		LicenseFile file = licenseContext.licenseFile;
		secureLicense = FindValidLicense(licenseContext, file.Licenses, false, licenseExceptionAttributes);
		if (secureLicense == null) secureLicense = FindValidLicense(licenseContext, licenseExceptionAttributes, true, null);
		if (secureLicense != null) secureLicense.LicenseFile.MarkUsed(licenseContext, true);
		return secureLicense;
	}
	/// <summary>
	/// Resolution and the final validation step are kept separate; this combines them for callers
	/// outside the class.
	/// </summary>
	internal static SecureLicense ValidateLicense(LicenseContext licenseContext) {
		SecureLicense license = ResolveLicense(licenseContext);
		return CompleteValidation(licenseContext, license);
	}
	/// <summary>
	/// Reads the license resource embedded with the provider type and gives it a sibling location
	/// beside the assembly, found by the design-time resolution service or else from CodeBase. When
	/// a file exists there on disk, in storage or in the cache, it wins if its ReleaseVersion is at
	/// least the embedded one's. For example, embedded 3 and on-disk 3 choose the on-disk file,
	/// while embedded 4 and on-disk 3 keep the embedded one. With no resource it returns null.
	/// </summary>
	public static LicenseFile LoadLicenseFile(Type providerType) {
		string target;
		using (Stream stream = ValueConverter.OpenEmbeddedResource(providerType, StringDecoder.Decode("ᓛᓞᓗᓝᓒᓖᓎᒗᓕᓒᓌ"), out target)) {
			if (stream != null) {
				LicenseFile rootLicenseFile = new LicenseFile();
				rootLicenseFile.ReadFrom(stream);
				rootLicenseFile.Prepare();
				string directory = null;
				ITypeResolutionService typeResolutionService;
				if (LicenseManager.CurrentContext != null) {
					typeResolutionService = LicenseManager.CurrentContext.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
					if (typeResolutionService != null) {
						string embedded = typeResolutionService.GetPathOfAssembly(providerType.Assembly.GetName());
						if (embedded != null) {
							directory = Path.Combine(embedded, providerType.Assembly.GetName().Name + StringDecoder.Decode("ᒗᓕᓍᓊᓝ"));
						}
					}
				}
				if (directory == null) directory = new Uri(providerType.Assembly.CodeBase).LocalPath + StringDecoder.Decode("ᒗᓕᓍᓊᓝ");
				rootLicenseFile._location = directory;
				string target2 = LicenseFile.GetCachePath(directory);
				if (File.Exists(directory) || LicenseFile.IsStoredFile(directory) || File.Exists(target2)) {
					LicenseFile backupLicenseFile = new LicenseFile(directory, true);
					backupLicenseFile.Prepare();
					if (rootLicenseFile.ReleaseVersion <= backupLicenseFile.ReleaseVersion) {
						return backupLicenseFile;
					}
				}
				return rootLicenseFile;
			}
		}
		return null;
	}
	private static SecureLicense FindLinkedLicense(LicenseContext context, ArrayList licenseExceptionAttributes) {
		if (context == null) return null;
		SecurityChecks.ThrowIfNull(licenseExceptionAttributes, StringDecoder.Decode("ᓍᓎᓕᓊᓢᒵᓒᓌᓎᓗᓜᓎᓜ"));
		// Skipping three frames starts the walk above the request machinery. Frames from this
		// library and the core library are passed over. The walk stops at the first assembly that
		// matches none of the excluded name prefixes and is not the licensed type's own assembly;
		// a frame with no method or declaring type, or a dynamic assembly, gives up.
		StackTrace trace = new StackTrace(3, false);
		Assembly instanceAssembly = null;
		SecureLicense secureLicense = null;
		try {
			for (int index = 0; index < trace.FrameCount; index++) {
				StackFrame frame = trace.GetFrame(index);
				MethodBase method = frame.GetMethod();
				if (method == null) return null;
				Type declaringType = method.DeclaringType;
				if (declaringType == null || declaringType.Assembly == null) return null;
				instanceAssembly = method.DeclaringType.Assembly;
				if (instanceAssembly != typeof(SecureLicense).Assembly && instanceAssembly != typeof(object).Assembly) {
					if (instanceAssembly is AssemblyBuilder) return null;
					string assemblyName = instanceAssembly.FullName;
					if (!assemblyName.StartsWith(StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖᒗ")) && !assemblyName.StartsWith(StringDecoder.Decode("ᓖᓜᓌᓘᓛᓕᓒᓋ")) && !assemblyName.StartsWith(StringDecoder.Decode("ᒼᓢᓜᓝᓎᓖᒕ")) && instanceAssembly != context.GetLicensedType().Assembly) break;
				}
			}
			if (instanceAssembly == null) return null;

			Hashtable descriptor = null;
			string assemblyFileName = HttpUtility.UrlDecode(instanceAssembly.CodeBase.Substring(instanceAssembly.CodeBase.LastIndexOf('/') + 1));
			// The descriptor cache is keyed by CodeBase; a non-Hashtable marker means an earlier
			// lookup found nothing, so the method returns at once without reading the resource
			// again.
			object exportedDescriptor = _embeddedLinkedDescriptors[instanceAssembly.CodeBase];
			descriptor = exportedDescriptor as Hashtable;
			if (descriptor == null) {
				if (exportedDescriptor != null) return null;
				lock (SyncRoot) {
					if (descriptor == null) {
						string resourceName;
						// The resource name comes from the calling assembly's file name, and a
						// missing or rejected resource is cached as a marker.
						Stream stream = ValueConverter.OpenEmbeddedResource(context.GetLicensedType(), string.Concat(assemblyFileName, StringDecoder.Decode("ᒗᓕᓒᓌᓎᓗᓜᓎᓜ")), true, out resourceName);
						if (stream == null) {
							_embeddedLinkedDescriptors[instanceAssembly.CodeBase] = new object();
							return null;
						}
						try {
							descriptor = LoadEmbeddedLinkedDescriptor(stream, assemblyFileName.ToUpper(CultureInfo.InvariantCulture));
							_embeddedLinkedDescriptors[instanceAssembly.CodeBase] = descriptor == null ? new object() : descriptor;
						}
						finally {
							stream.Close();
						}
						if (descriptor == null) return null;
					}
				}
			}
			// Exact assembly-qualified lookup first, then a version-insensitive scan, so a linked
			// license survives a version change of the licensed assembly.
			string linkedLicense = descriptor[context.GetLicensedType().AssemblyQualifiedName] as string;
			if (linkedLicense == null) linkedLicense = GetEntry(descriptor, context.GetLicensedType().AssemblyQualifiedName);
			if (linkedLicense == null) return null;
			LicenseFile linkedFile = new LicenseFile();
			linkedFile.LoadXml(linkedLicense);
			// The location combines the caller's path, a suffix and a hash of the licensed type's
			// name. A file already saved at that location replaces the embedded XML, and otherwise
			// the XML is prepared as loaded.
			linkedFile._location = string.Concat(new Uri(instanceAssembly.CodeBase).LocalPath, StringDecoder.Decode("ᒗᓕᓒᓌᓎᓗᓜᓎᓜᒗ"), BrowserLauncher.ComputeHash(context.GetLicensedType().AssemblyQualifiedName).ToString(StringDecoder.Decode("ᓁ"), CultureInfo.InvariantCulture));
			if (File.Exists(linkedFile.Location) || LicenseFile.IsStoredFile(linkedFile.Location)) {
				linkedFile.LoadFromPath(linkedFile.Location, true);
			}
			else linkedFile.Prepare();
			secureLicense = FindValidLicense(context, linkedFile.Licenses, false, licenseExceptionAttributes);
		}
		finally {
			// Runs on every exit path, including early returns and exceptions, and records a
			// low-severity note whenever no license was found.
			if (secureLicense == null) context.ReportError(StringDecoder.Decode("ᒮᓈᒷᓘᒬᓘᓖᓙᓒᓕᓎᓍᒵᓒᓌᓎᓗᓜᓎᓜ"), null, null, ErrorSeverity.Low, new object[0]);
		}
		return secureLicense;
	}
	/// <summary>
	/// Linear scan that compares names with their version part removed, ignoring case; the first
	/// match wins.
	/// </summary>
	private static string GetEntry(Hashtable descriptor, string typeName) {
		typeName = RemoveVersion(typeName);
		foreach (string key in descriptor.Keys) {
			if (string.Compare(RemoveVersion(key), typeName, true, CultureInfo.InvariantCulture) == 0) {
				return descriptor[key] as string;
			}
		}
		return null;
	}
	/// <summary>
	/// Cuts from two characters before the marker up to, but not including, the next comma. For
	/// example, with the marker at index 20 and a comma at 30, Remove(18, 12) drops indices 18 to
	/// 29 and keeps the comma. With no later comma, everything from index 18 on is dropped.
	/// </summary>
	private static string RemoveVersion(string typeName) {
		int start = typeName.IndexOf(StringDecoder.Decode("ᒿᓎᓛᓜᓒᓘᓗᒦ"));
		if (start == -1) return typeName;
		int end = typeName.IndexOf(',', start);
		if (end == -1) return typeName.Substring(0, start - 2);
		return typeName.Remove(start - 2, end - start + 2);
	}
	/// <summary>
	/// The binder restricts deserialization to three types. The result is accepted only as an
	/// object array whose first element equals the expected signature, the upper-cased assembly
	/// file name; its second element is returned as the descriptor table, and anything else gives
	/// null.
	/// </summary>
	private static Hashtable LoadEmbeddedLinkedDescriptor(Stream descriptorPathsSteam, string acceptableSignature) {
		IFormatter serializer = new BinaryFormatter();
		serializer.Binder = new DescriptorBinder();
		object dr = serializer.Deserialize(descriptorPathsSteam);
		object[] obj = dr as object[];
		if (obj != null && obj[0] is string && (string) obj[0] == acceptableSignature) {
			return obj[1] as Hashtable;
		}
		return null;
	}

	/// <summary>
	/// Two sections, each with a localized heading, a separator line and a blank line, followed by
	/// the system report and then the assembly report.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]public static string GetDiagnosticReport() {
		StringBuilder result = new StringBuilder();
		result.Append(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒼᓢᓜᓝᓎᓖᒲᓗᓏᓘ"), new object[0]));
		result.Append(Environment.NewLine);
		result.Append(StringDecoder.Decode("ᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖ"));
		result.Append(Environment.NewLine);
		result.Append(Environment.NewLine);
		result.Append(ValueConverter.BuildSystemReport());
		result.Append(Environment.NewLine);
		result.Append(Environment.NewLine);
		result.Append(LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒪᓜᓜᓎᓖᓋᓕᓒᓎᓜ"), new object[0]));
		result.Append(Environment.NewLine);
		result.Append(StringDecoder.Decode("ᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖᒖ"));
		result.Append(Environment.NewLine);
		result.Append(Environment.NewLine);
		result.Append(ValueConverter.BuildAssemblyReport());
		return result.ToString();
	}
	/// <summary>
	/// TryEnter only probes the lock: when another thread holds SyncRoot, the work runs
	/// asynchronously so a shutdown handler does not block, and otherwise the lock is released and
	/// the work runs inline, taking the lock itself. Monitor is reentrant, so a thread already
	/// holding SyncRoot runs inline.
	/// </summary>
	public static void DisposeCachedLicenses() {
		if (!Monitor.TryEnter(SyncRoot)) {
			MethodInvoker method = new MethodInvoker(Save2);
			method.BeginInvoke(null, null);
			return;
		}
		Monitor.Exit(SyncRoot);
		Save2();
	}
	/// <summary>
	/// Snapshots and clears the cache under the lock, then disposes outside it, so slow waits in
	/// ProcessAndRelease do not hold SyncRoot. Enumerating a Hashtable yields DictionaryEntry
	/// items.
	/// </summary>
	private static void Save2() {
		ArrayList pendingLicenses = new ArrayList();
		lock (SyncRoot) {
			pendingLicenses.AddRange(_licenses);
			_licenses.Clear();
		}
		ProcessAndRelease(pendingLicenses);
	}
	/// <summary>
	/// Same probe-then-run pattern as DisposeCachedLicenses, applied to one type.
	/// </summary>
	public static void InvalidateCachedType(Type providerType) {
		if (!Monitor.TryEnter(SyncRoot)) {
			TypeCallback method = new TypeCallback(Release2);
			method.BeginInvoke(providerType, null, null);
			return;
		}
		Monitor.Exit(SyncRoot);
		Release2(providerType);
	}
	/// <summary>
	/// Removes entries whose key starts with the type name, with the assembly-plus-type key, or
	/// with the assembly-wide key built from the suffix. Matches are collected first and removed
	/// afterwards, because changing a Hashtable while enumerating it throws.
	/// </summary>
	private static void Release2(Type providerType) {
		if (providerType == null) return;
		string assemblyFileName = AssemblyNames.StripVersion(providerType.Assembly);
		string assemblyKey = assemblyFileName + providerType.FullName;
		string supertypeAssemblyKey = assemblyFileName + StringDecoder.Decode("ᒗᒓ");
		string targetTypeName = providerType.FullName;
		ArrayList pendingLicenses = new ArrayList();
		lock (SyncRoot) {
			foreach (DictionaryEntry nextEntry in _licenses) {
				string key = nextEntry.Key as string;
				if (key.StartsWith(targetTypeName) || key.StartsWith(assemblyKey) || key.StartsWith(supertypeAssemblyKey)) pendingLicenses.Add(nextEntry);
			}
			foreach (DictionaryEntry nextEntry in pendingLicenses) _licenses.Remove(nextEntry.Key);
		}
		ProcessAndRelease(pendingLicenses);
	}
	/// <summary>
	/// For each license, its pending contexts are snapshotted and cleared under the lock. Each
	/// context then gets up to 10000 ms to finish delayed limits, with a low-severity record,
	/// before the license is disposed.
	/// </summary>
	private static void ProcessAndRelease(ArrayList pendingLicenses) {
		foreach (DictionaryEntry entry in pendingLicenses) {
			SecureLicense license = entry.Value as SecureLicense;
			if (license._pendingContexts != null) {
				ArrayList licenseContexts = new ArrayList();
				lock (SyncRoot) {
					licenseContexts.AddRange(license._pendingContexts);
					license._pendingContexts.Clear();
				}
				foreach (LicenseContext licenseContext in licenseContexts)
					licenseContext.WaitForDelayedLimits(10000, new ValidationRecord(StringDecoder.Decode("ᒮᓈᒬᓊᓌᓑᓎᒻᓎᓜᓎᓝ"), null, null, ErrorSeverity.Low, new object[0]), null);
			}
			license.Dispose();
		}
	}
	/// <summary>
	/// Same probe-then-run pattern as DisposeCachedLicenses, applied to one license.
	/// </summary>
	public static void ReleaseLicense(SecureLicense license) {
		if (!Monitor.TryEnter(SyncRoot)) {
			LicenseCallback method = new LicenseCallback(Invalidate2);
			method.BeginInvoke(license, null, null);
			return;
		}
		Monitor.Exit(SyncRoot);
		Invalidate2(license);
	}
	/// <summary>
	/// A cache entry matches when both serial number and file location agree, or when the license
	/// id alone agrees.
	/// </summary>
	private static void Invalidate2(SecureLicense license) {
		ArrayList pendingLicenses = new ArrayList();
		SecureLicense currentLicense;
		lock (SyncRoot) {
			foreach (DictionaryEntry entry in _licenses) {
				currentLicense = entry.Value as SecureLicense;
				if ((currentLicense.SerialNumber == license.SerialNumber && currentLicense.LicenseFile.Location == license.LicenseFile.Location) || currentLicense.LicenseId == license.LicenseId) pendingLicenses.Add(entry);
			}
			foreach (DictionaryEntry entry in pendingLicenses) _licenses.Remove(entry.Key);
		}
		ProcessAndRelease(pendingLicenses);
	}
	/// <summary>
	/// Looks up the instance assembly name joined with the licensed type name; a null instance
	/// leaves only the type name, since Concat treats null as empty. It then tries the
	/// assembly-wide key built from the licensed type's assembly and the suffix. A hit without a
	/// Source is ignored, and any other hit is revalidated, so an entry that fails or throws is
	/// marked uncached, disposed and removed.
	/// </summary>
	private static SecureLicense FindCachedLicense(LicenseContext context) {
		SecureLicense license = null;
		string cacheAssemblyName = null;
		string assemblyKey = null;
		StringBuilder uriKey = new StringBuilder();
		if (cacheAssemblyName == null) cacheAssemblyName = context.GetInstance() != null ? AssemblyNames.StripVersion(context.GetInstance().GetType().Assembly) : null;
		assemblyKey = string.Concat(cacheAssemblyName, context.GetLicensedType().FullName);
		lock (SyncRoot) {
			license = _licenses[assemblyKey] as SecureLicense;
			if (license == null) license = _licenses[string.Concat(assemblyKey, uriKey.ToString())] as SecureLicense;
			if (license == null) {
				assemblyKey = string.Concat(cacheAssemblyName, AssemblyNames.StripVersion(context.GetLicensedType().Assembly), StringDecoder.Decode("ᒗᒓ"));
				license = _licenses[assemblyKey] as SecureLicense;
				if (license == null) license = _licenses[string.Concat(assemblyKey, uriKey.ToString())] as SecureLicense;
			}
		}
		if (license == null || license.Source == null) return null;
		try {
			SecureLicense validCachedLicense = CompleteValidation(context, license);
			if (validCachedLicense == null) {
				license._isCached = false;
				license.Dispose();
				_licenses.Remove(assemblyKey);
			}
			return validCachedLicense;
		}
		catch {
			lock (SyncRoot) {
				license._isCached = false;
				license.Dispose();
				_licenses.Remove(assemblyKey);
			}
			return null;
		}
	}
	/// <summary>
	/// Routes the component-model call through RequestLicense with the supplied context, so a
	/// failure surfaces as NoLicenseException.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, Type type, object instance, bool allowExceptions) {
		return RequestLicense(instance, type, null, context);
	}
	/// <summary>
	/// Registers one callback per assembly and kind, and only callers inside that assembly may do
	/// so. The method is matched by name ignoring case among public and non-public instance
	/// methods; a duplicate key or a missing method throws, and nothing is stored in either case.
	/// </summary>
	public static void RegisterCallback(Assembly assembly, RegistrationKind kind, object instance, string methodName, string label) {
		SecurityChecks.ThrowIfNull(assembly, StringDecoder.Decode("ᓊᓜᓖ"));
		SecurityChecks.ThrowIfNull(instance, StringDecoder.Decode("ᓙᓛᓘᓌᓎᓜᓜᓘᓛ"));
		SecurityChecks.ThrowIfNull(methodName, StringDecoder.Decode("ᓖᓎᓝᓑᓘᓍᒷᓊᓖᓎ"));
		SecurityChecks.IsCallerInAssembly(assembly);
		string key = string.Concat(assembly.FullName, StringDecoder.Decode("ᒣ"), kind.ToString());
		lock (SyncRoot) {
			if (_linkedTypes[key] != null) throw new SecureLicenseException(StringDecoder.Decode("ᒮᓈᒹᓛᓘᓌᓎᓜᓜᓘᓛᒪᓕᓛᓎᓊᓍᓢᒻᓎᓐᓒᓜᓝᓎᓛᓎᓍ"));
			LicenseRegistration linkedType = new LicenseRegistration();
			linkedType.Assembly = assembly;
			linkedType.Kind = kind;
			linkedType.Instance = instance;
			linkedType.MemberName = methodName;
			linkedType.Label = label;
			linkedType.Method = instance.GetType().GetMethod(methodName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance | BindingFlags.Instance);
			if (linkedType.Method == null) throw new SecureLicenseException(StringDecoder.Decode("ᒮᓈᒹᓛᓘᓌᓎᓜᓜᓘᓛᒶᓎᓝᓑᓘᓍᒷᓘᓝᒯᓘᓞᓗᓍ"), new object[] {methodName});
			_linkedTypes[key] = linkedType;
		}
	}
	/// <summary>
	/// Builds the same key as RegisterCallback from the licensed type's assembly and returns null
	/// when nothing is registered.
	/// </summary>
	internal static LicenseRegistration GetRegistration(LicenseContext context, RegistrationKind kind) {
		Assembly providerAssembly = context.GetLicensedType().Assembly;
		return _linkedTypes[string.Concat(providerAssembly.FullName, StringDecoder.Decode("ᒣ"), kind.ToString())] as LicenseRegistration;
	}

	/// <summary>
	/// One queued event call: the delegate with its arguments, plus the context it was raised for.
	/// </summary>
	private struct QueuedInvocation {
		public LicenseContext Context;
		public Delegate Target;
		public object[] Arguments;
		public QueuedInvocation(LicenseContext context, Delegate target, params object[] args) {
			Context = context;
			Target = target;
			Arguments = args;
		}
	}
	/// <summary>
	/// Runs RequestLicense on an STA thread and keeps either the license or the thrown exception
	/// for the caller to read after Run.
	/// </summary>
	private class LicenseRequestWorker : BackgroundWork {
		private object _instance;
		private Type _type;
		private LicenseRequest _requestInfo;
		private System.ComponentModel.LicenseContext _licenseContext;
		private Exception _error;
		private SecureLicense _license;
		public LicenseRequestWorker(object instance, Type type, LicenseRequest requestInfo, System.ComponentModel.LicenseContext licenseContext) {
			_instance = instance;
			_type = type;
			_requestInfo = requestInfo;
			_licenseContext = licenseContext;
			RequireSta(true);
		}
		protected override void Work() {
			try {
				_license = ActionDispatcher.RequestLicense(_instance, _type, _requestInfo, _licenseContext);
			}
			catch (Exception ex) {
				_error = ex;
			}
		}
		public Exception GetError() {
			return _error;
		}
		public SecureLicense GetLicense() {
			return _license;
		}
	}
	/// <summary>
	/// Same STA pattern for ValidateInstance, keeping the boolean result or the exception.
	/// </summary>
	private class InstanceValidationWorker : BackgroundWork {
		private object _instance;
		private Type _type;
		private LicenseRequest _requestInfo;
		private SecureLicense _license;
		private Exception _error;
		private bool _result;
		public InstanceValidationWorker(SecureLicense license, object instance, Type type, LicenseRequest requestInfo) {
			_license = license;
			_instance = instance;
			_type = type;
			_requestInfo = requestInfo;
			RequireSta(true);
		}
		protected override void Work() {
			try {
				_result = ActionDispatcher.ValidateInstance(_license, _instance, _type, _requestInfo);
			}
			catch (Exception ex) {
				_error = ex;
			}
		}
		public Exception GetError() {
			return _error;
		}
		public bool GetResult() {
			return _result;
		}
	}
	/// <summary>
	/// Filled by RegisterCallback; Method is the resolved MethodInfo to call on Instance.
	/// </summary>
	internal sealed class LicenseRegistration {
		public Assembly Assembly;
		public RegistrationKind Kind;
		public object Instance;
		public string MemberName;
		public MethodInfo Method;
		public string Label;
	}
	private sealed class DescriptorBinder : SerializationBinder {
		/// <summary>
		/// Binds by full type name alone, ignoring the assembly name; any type other than these
		/// three throws SerializationException.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName) {
			if (typeName == typeof(Hashtable).FullName) return typeof(Hashtable);
			if (typeName == typeof(object[]).FullName) return typeof(object[]);
			if (typeName == typeof(string).FullName) return typeof(string);
			throw new SerializationException(typeName);
		}
	}
	/// <summary>
	/// Delegates used with BeginInvoke to run Release2 and Invalidate2 asynchronously.
	/// </summary>
	private delegate void TypeCallback(Type type);
	private delegate void LicenseCallback(SecureLicense license);
}
