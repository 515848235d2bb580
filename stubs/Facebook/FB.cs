// Stand-in for the Facebook SDK: sign-in can't be had here, so the player is never logged in.
public static class FB
{
    public static bool IsLoggedIn
    {
        get { return false; }
    }
}
