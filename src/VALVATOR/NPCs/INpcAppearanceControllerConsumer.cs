namespace VALVATOR.NPCs
{
    // A part of a character model that needs the model's appearance controller.
    public interface INpcAppearanceControllerConsumer
    {
        void SetNpcAppearanceController(NpcAppearanceController controller);
    }
}
