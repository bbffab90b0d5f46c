/*
 * Stand-in for the host's error type (Think.RPC.Client): a failed or unroutable remote call.
 */
using System;

namespace Think.RPC.Client.Primitives
{
	public class RemoteException : Exception
	{
		public RemoteException(string message)
			: base(message)
		{
		}

		public RemoteException(Exception innerException)
			: base(innerException.Message, innerException)
		{
		}
	}
}
