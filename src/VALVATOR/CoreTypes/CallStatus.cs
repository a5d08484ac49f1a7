/*
 * Four call states: none, outgoing, incoming and in progress.
 */
using UnityEngine;

namespace VALVATOR.CoreTypes
{
	public enum CallStatus
	{
		None,
		OutgoingCall,
		IncomingCall,
		CallInProgress
	}
}
