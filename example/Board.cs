/// <summary>The board of a level, as `show` prints it and `swipe` and `tap` touch it.</summary>
public static class Board
{
    public static string Print() => "";

    public static string Touch(int[] cells) => "no board\n";
}
