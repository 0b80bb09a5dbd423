using System.Collections;
using System.Collections.Specialized;

namespace EvneRen.Serialization
{
	/// <summary>
	/// Which properties a Serialize call writes for one class key, read from propsDictionary as
	/// <see cref="IXmlSerializable"/> describes it: with serializeSelected the names listed under
	/// the key are written (the key itself listed means all), without it they are left out (the
	/// key itself listed means none); a null dictionary writes everything.
	/// </summary>
	internal sealed class PropertySelection
	{
		private IDictionary m_propsDictionary;
		private bool m_serializeSelected;
		private string m_key;
		private StringCollection m_selected;
		private bool m_serializeAll;

		/// <summary>
		/// Reads the names listed under key.
		/// </summary>
		public PropertySelection(IDictionary propsDictionary, bool serializeSelected, string key)
		{
			m_propsDictionary = propsDictionary;
			m_serializeSelected = serializeSelected;
			m_key = key;
			m_selected = new StringCollection();

			if (propsDictionary != null)
				m_selected = (StringCollection)propsDictionary[key];

			if (serializeSelected && m_selected != null && m_selected.Contains(key))
				m_serializeAll = true;
		}

		/// <summary>
		/// True when nothing of the key is written: the key itself is left out, or a selection is
		/// asked for and the key lists nothing.
		/// </summary>
		public bool WritesNothing
		{
			get
			{
				if (!m_serializeSelected && m_selected != null && m_selected.Contains(m_key))
					return true;
				if (m_serializeSelected && m_propsDictionary != null && m_selected == null)
					return true;
				return false;
			}
		}

		/// <summary>
		/// True when the property of the given name is written.
		/// </summary>
		public bool Writes(string name)
		{
			return m_propsDictionary == null || m_selected == null || m_serializeAll ||
				(m_serializeSelected && m_selected.Contains(name)) || (!m_serializeSelected && !m_selected.Contains(name));
		}
	}
}
