using System;
using DeployLX.Licensing.v3;

/// <summary>
/// Sending the extension requests: one request a limit, all at once. When the last one has
/// finished, the panel shows success if every server extended its limit, else the error.
/// </summary>
partial class ExtendOnlinePanel
{
	private void StartRequests()
	{
		ServerExtendRequest[] started = new ServerExtendRequest[this.limits.Length];
		// The array is in place before any request starts, so a request finishing early finds
		// the others (still null, so not finished).
		this.requests = started;
		for (int i = 0; i < this.limits.Length; i++)
			started[i] = new ServerExtendRequest((ExtendableLimit2)(object)this.limits[i], this.GetSkinHost().Context, new EventHandler(this.OnRequestCompleted));
	}

	/// <summary>
	/// Runs on the worker's thread, so it moves to the UI thread before touching the panel.
	/// </summary>
	private void OnRequestCompleted(object sender, EventArgs e)
	{
		if (this.InvokeRequired)
		{
			this.BeginInvoke(new EventHandler(this.OnRequestCompleted), new object[] { sender, e });
			return;
		}

		bool success = true;
		for (int i = 0; i < this.requests.Length; i++)
		{
			ServerExtendRequest request = this.requests[i];
			if (request == null || request.Handle == null || !request.Handle.IsCompleted)
				return;
			if (request.result != ValidationResult.Valid)
				success = false;
		}

		if (this.progressTimer != null)
			this.progressTimer.Enabled = false;
		if (success)
			this.ShowCompleted();
		else
			this.ShowFailed();
	}

	sealed partial class ServerExtendRequest
	{
		/// <summary>The server's answer, read from the worker when it completes.</summary>
		internal ValidationResult result;
	}
}
