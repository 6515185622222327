namespace GooglePlayGames.BasicApi
{
    #region Using Directives

    using System.Linq;

    #endregion

    /// <summary>
    /// Listener for loading and conflict resolving state from the cloud.
    /// </summary>
    public interface OnStateLoadedListener
    {
        /// <summary>
        /// Called when the state has been loaded.
        /// </summary>
        /// <remarks>
        /// This method is called after the client has attempted
        /// to read from the server.
        /// 
        /// Before this method is called
        /// the client will have attempted to resolve conflicts
        /// by either automatic means (Last write wins), or
        /// manual means (OnStateConflict).
        /// <para>If the data is null, and 
        /// <paramref name="success"/> is true, then the
        /// data is not found.
        /// </para>
        /// </remarks>
        /// <param name='success'>
        /// Success value.
        /// </param>
        /// <param name='slot'>
        /// slot where the data was found.  If the <c>success</c>
        /// value is false, then the slot will be the same as what was
        /// previously passed into the loadState api
        /// </param>
        /// <param name='data'>
        /// Data loaded.  If the slot has no associated data or could not
        /// be loaded then this data object will be null, and success will be
        /// true.  If the <c>success</c> value is false, then the 
        /// data will always be null.
        /// </param>
        void OnStateLoaded(bool success, int slot, byte[] data);

        /// <summary>
        /// Called when a conflict occurs.
        /// </summary>
        /// <remarks>
        /// If this method returns null then no conflict resolution
        /// will be done.  The <c>OnStateLoaded</c> method will contain the
        /// data.
        /// </remarks>
        /// <returns>The resolved data.</returns>
        /// <param name="slot">Slot.</param>
        /// <param name="localData">Local data.</param>
        /// <param name="serverData">Server data.</param>
        byte[] OnStateConflict(int slot, byte[] localData, byte[] serverData);

        /// <summary>
        /// Called when a save has been completed.
        /// </summary>
        /// <remarks>
        /// This method is called after the game state
        /// has been persisted to cloud storage and the required number
        /// of users have acknowledged the state.
        /// 
        /// It is acceptable for the server to save
        /// the saved state without the required number
        /// of confirmations.  In the case this method
        /// will be called with the <c>success</c>
        /// parameter set to false.
        /// </remarks>
        /// <param name="success">If set to <c>true</c> success.</param>
        /// <param name="slot">Slot where the game state is stored.</param>
        void OnStateSaved(bool success, int slot);
    }
}
