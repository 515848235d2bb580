// Indices into UIManager.sounds for the sounds that the scripts play by name.
public static class SOUND
{
    public const int CLICK = 0;
    public const int DING_WIN = 2;
    public const int DING_LOSE = 5;
}
