/*
 * Runs a validation method on a thread of its own, started by the constructor, and stays
 * registered as an observer of the context until that thread ends. The thread stores the result or
 * the exception and reports errors when asked. Whether the method returns or throws, it then calls
 * the completion handler on the worker thread before removing the observer. GetResult joins the
 * thread if it has not finished, and Cancel aborts it.
 */
using System.Threading;
using DeployLX.Licensing.v3;

internal sealed class ValidationWorker
{
	private bool _aborted = false;
	private readonly System.EventHandler _onCompleted;
	private readonly Thread _thread;
	private readonly LicenseContext _context;
	private readonly bool _reportError;
	private readonly ValidationMethod _validationMethod;
	private readonly object[] _methodArgs;
	private bool _isCompleted;
	private ValidationResult _retVal;
	private System.Exception _exception;

	public ValidationWorker(ValidationMethod validationMethod, LicenseContext context, bool reportError, object[] args, System.EventHandler completedHandler)
	{
		context.AddObserver(this);
		_onCompleted = completedHandler;
		_context = context;
		_reportError = reportError;
		_methodArgs = args;
		_validationMethod = validationMethod;

		_thread = new Thread(new ThreadStart(BackgroundThreadProc));
		_thread.Start();
	}

	public bool IsCompleted
	{
		get
		{
			return _isCompleted;
		}
	}

	public System.Exception Exception
	{
		get
		{
			return _exception;
		}
	}

	/// <summary>
	/// The routine that is used on the background thread to start the license validation method.
	/// </summary>
	void BackgroundThreadProc()
	{
		try
		{
			this._retVal = this._validationMethod(this._context, this._reportError, this._methodArgs);
			
			_isCompleted = true;
		}
		catch(System.Exception ex)
		{
			if(_reportError)
			{
				if(ex is System.Threading.ThreadAbortException)
				{
					// Aborts requested through Cancel are not reported.
					if(!_aborted)
					{
						_context.ReportError("Validation aborted", null, ex, ErrorSeverity.Low);
					}
				}
				else
				{
					_context.ReportError("There was an error communicating with the server.", null, ex, ErrorSeverity.High);
				}
			}

			_exception = ex;
			// Any exception sets _aborted, so GetResult then returns Aborted whether the thread
			// was cancelled or the method threw.
			_aborted = true;

			_isCompleted = true;
		}
		finally
		{
			if(this._onCompleted != null) this._onCompleted(this, System.EventArgs.Empty);
			_context.RemoveObserver(this);
		}
	}

	public void Cancel()
	{
		// Set before the abort, so the worker's catch block does not report the abort it causes.
		this._aborted = true;

		this._thread.Abort();
		try
		{

			_isCompleted = true;

			if(this._onCompleted != null) this._onCompleted(this, System.EventArgs.Empty);
		}
		catch(System.Exception ex)
		{
			if(_reportError)
			{
				_context.ReportError("There was an error communicating with the server.", null, ex, ErrorSeverity.High);
			}
		}
	}

	public ValidationResult GetResult()
	{
		if(this._aborted)
		{
			return ValidationResult.Aborted;
		}

		// Blocks the caller until the worker thread ends.
		if(_isCompleted == false)
			this._thread.Join();

		return this._retVal;
	}
}
