namespace VALVATOR.Scripting
{
    /// <summary>
    /// Provides a duck-type interface representing an NPC.
    /// </summary>
    public interface INpc
    {
        /// <summary>
        /// Gets the id of the NPC when it carries the given label.
        /// </summary>
        /// <param name="label">The label to check on the duck-type interface.</param>
        /// <param name="id">Returns the id as an out parameter.</param>
        /// <returns>True if the interface has the label, false otherwise.</returns>
        bool TryGetIdIfHasLabel(string label, out int id);
    }
}
