/*
 * Callback type that receives an Exception for chat errors.
 */
using System;

namespace daltezo.chat
{
	public delegate void OnErrorDelegate (Exception _error);
}
