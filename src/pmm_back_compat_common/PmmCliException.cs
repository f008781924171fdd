/*
 * Carries a nonzero pmmcli error code together with its message.
 */
using System;

namespace pmm_back_compat_common
{
	public class PmmCliException : Exception
	{
		public int ErrCode { get; }

		public PmmCliException(int errCode, String message) : base(message)
		{
			ErrCode = errCode;
		}
	}
}
