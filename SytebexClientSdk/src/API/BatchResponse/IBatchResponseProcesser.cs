/*
 * Contract for batch responses: parse one from a string, say whether it updates player state, and
 * process it.
 */
using Sytebex.ClientSdk.API.BatchResponse;

namespace Sytebex.ClientSdk.API.BatchResponse
{
    public interface IBatchResponseProcesser
    {
		void ProcessBatchResponse(IBatchResponse batchResponse);
		bool WillUpdatePlayerState(IBatchResponse batchResponse);
		IBatchResponse DeserializeBatchResponse(string batchResponseString);
    }
}
