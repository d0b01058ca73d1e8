/*
 * A list of parameters that also answers name-based lookups by linear scan, matching the first
 * parameter whose name equals the given one exactly.
 */
using System.Collections.Generic;
using System.Data;

namespace AlveFen.Common.Persistence.Db
{
	public sealed class SqlProxyParameterCollection : List<IDataParameter>, IDataParameterCollection
	{
		internal SqlProxyParameterCollection()
		{
		}

		#region IDataParameterCollection
		public object this[string parameterName]
		{
			get
			{
				int index = IndexOf(parameterName);
				// Returns null for an unknown name instead of throwing, and Contains relies on
				// this.
				return index < 0 ? null : this[index];
			}
			set
			{
				IDataParameter parameter = (IDataParameter)value;
				int i = IndexOf(parameterName);
				if (i >= 0)
				{
					this[i] = parameter;
				}
				else
				{
					Add(parameter);
				}
				// Renaming the stored parameter to the key means later lookups by that key find
				// it.
				parameter.ParameterName = parameterName;
			}
		}

		public bool Contains(string parameterName)
		{
			return this[parameterName] != null;
		}

		public int IndexOf(string parameterName)
		{
			for (int i = 0; i < Count; ++i)
			{
				if (this[i].ParameterName == parameterName)
				{
					return i;
				}
			}
			return -1;
		}

		public void RemoveAt(string parameterName)
		{
			int i = IndexOf(parameterName);
			if (i >= 0)
			{
				RemoveAt(i);
			}
		}
		#endregion
	}
}
