namespace VALVATOR.NPCs
{
    // A part of a character model that follows the character's size.
    public interface ISizeConsumer
    {
        void SetSize(float size);
    }
}
