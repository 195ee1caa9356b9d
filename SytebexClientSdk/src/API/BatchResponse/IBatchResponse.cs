namespace Sytebex.ClientSdk.API.BatchResponse
{
    /// <summary>
    /// A game event batch response as the game's IBatchResponseProcesser reads it.
    /// </summary>
    public interface IBatchResponse
    {
    }
}
