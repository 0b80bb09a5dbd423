/*
 * Keeps an ordered list of URL strings, and each change the base collection announces passes
 * through BrowserLauncher.ValidateUri in OnChanging before it takes effect. Lists are exchanged as
 * '|'-separated text: JoinUris and ToString build that text, and ParseUris reads it back into a
 * new collection.
 */
using System;
using System.Text;

namespace DeployLX.Licensing.v3
{
	[Serializable]
	internal sealed class UriCollection : DeployLX.Licensing.v3.WithEventsCollection
	{
		public static readonly string[] UrlSchemes = { "http", "https", "ftp", "file" };
		public static readonly string[] ResourceSchemes = { "http", "res", "embed", "https", "ftp", "file" };

		public UriCollection()
		{
		}

#region Properties
		public string this[int index]
		{
			get
			{
				return this.InnerList[index] as string;
			}
			set
			{
				this.InnerList[index] = value;
			}
		}
#endregion

#region PublicMethods
		protected override void OnChanging(ItemChangedEventArgs e)
		{
			string url = e.Element as string;
			BrowserLauncher.ValidateUri(url, true);
			base.OnChanging(e);
		}

		public int AddUri(string value)
		{
			return this.InnerList.Add(value);
		}
		public void AddUriArray(string[] urls)
		{
			if(urls == null) return;
			foreach(string url in urls) this.AddUri(url);
		}
		/// <summary>
		/// Blank pieces are skipped, but kept pieces are added untrimmed, unlike in ParseUris.
		/// </summary>
		public void AddDelimitedUris(string urls)
		{
			if(urls != null && urls.Length > 0)
			foreach(string url in urls.Split('|'))
			{
				if(url.Trim().Length != 0)
					this.AddUri(url);
			}
		}
		public void AddUriCollection(UriCollection urls)
		{
			if(urls != null) 
				foreach(string url in urls) this.AddUri(url);
		}
		public void InsertUri(int index, string value)
		{
			this.InnerList.Insert(index, value);
		}
		public void RemoveUri(string value)
		{
			this.InnerList.Remove(value);
		}

		public void CopyUrisTo(string[] array, int index)
		{
			this.InnerList.CopyTo(array, index);
		}

		public int IndexOfUri(string value)
		{
			return this.InnerList.IndexOf(value);
		}
		public bool ContainsUri(string value)
		{
			return this.InnerList.Contains(value);
		}
		public string JoinUris()
		{
			// An empty list gives null rather than "", so ToString can return null.
			if(this.Count == 0) return null;
			StringBuilder sb = new StringBuilder();
			foreach(string s in this)
			{
				if(sb.Length > 0) sb.Append('|');
				sb.Append(s);
			}
			return sb.ToString();
		}

		public static UriCollection ParseUris(string value)
		{
			// Each piece is trimmed and validated, and empty ones are skipped, so "a | b |" gives
			// "a" and "b"; null, empty or all-blank input gives null rather than an empty
			// collection.
			if(value == null || value.Length == 0) return null;
			string[] ss = value.Split('|');
			UriCollection collection = new UriCollection();
			foreach(string s in ss)
			{
				string u = s.Trim();
				BrowserLauncher.ValidateUri(u, true);
				if(u.Length > 0) collection.AddUri(u);
			}
			if(collection.Count == 0) return null;
			return collection;
		}

		public override string ToString()
		{
			return this.JoinUris();
		}
#endregion
	}
}
