/*
 * Holds the outcome of an operation as a success flag, a list of data items and a list of error
 * messages. Both lists start empty; addError and addData recreate a list if its property was set
 * to null, then append.
 */
using System;
using System.Collections.Generic;

namespace Renlera.PreInput.Utils.entity
{
	/*-----------------------------------------------------------------------------
	* 通信约定
	*-----------------------------------------------------------------------------*/
	public class ResultType
	{

		/// <summary>
		/// Stays false until Result is set.
		/// </summary>
		private bool _result;
		private IList<Object> _data;
		private IList<String> _error;

		public ResultType()
		{
			_data = new List<object>();
			_error = new List<string>();
		}

		public bool Result
		{
			get
			{
				return this._result;
			}
			set
			{
				this._result = value;
			}
		}

		public IList<Object> Data
		{
			get
			{
				return this._data;
			}
			set
			{
				this._data = value;
			}
		}

		public IList<string> Error
		{
			get
			{
				return this._error;
			}
			set
			{
				this._error = value;
			}
		}

		public void addError(string errInfo)
		{
			if (this.Error == null)
			{
				this.Error = new List<string>();
			}
			this.Error.Add(errInfo);
		}

		public void addData(Object info)
		{
			if (this.Data == null)
			{
				this.Data = new List<Object>();
			}
			this.Data.Add(info);
		}

	}
}
