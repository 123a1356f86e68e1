public static partial class Scenes
{
    public static void MissionsScene() { }
    public static void ShopScene() { }
}
