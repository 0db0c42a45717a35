// Replacement of the Vungle SDK's activity hooks (global namespace): there is no video player to pause or resume.
public static class Vungle
{
    public static void onPause()
    {
    }

    public static void onResume()
    {
    }
}
