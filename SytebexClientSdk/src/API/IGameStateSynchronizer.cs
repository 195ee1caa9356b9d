using Sytebex.ClientSdk.API.BatchResponse;

namespace Sytebex.ClientSdk.API
{
    /// <summary>
    /// An <c>IGameStateSynchronizer</c> is used for processing the universe and player state as returned thru batch response.
    /// </summary>
    public interface IGameStateSynchronizer
    {
		/// <summary>
		/// Called when game state is retrieved after login or conflict resolved by server.
		/// </summary>
		/// <param name="playerState">in json string format</param>
		void SetProgression(string playerState);
		/// <summary>
		/// Called when new events are retrieved from the server.
		/// </summary>
		/// <param name="eventList">in json string format</param>
		void ApplyEventData(string eventList);
		/// <summary>
		/// Called when reset progression is required
		/// </summary>
		void ResetProgression();
        /// <summary>
        /// Called on any game server response, whatever its content.
        /// </summary>
        void OnAnyServerGameResponse();
    }
}
