/*
 * Builds the level screen from objects and components. A canvas carries coins, moves, the goal
 * list, text anchors, the board background, the vampire animation, win, lose, more-moves and
 * tutorial panels, and three booster buttons. A Grid object tagged GridController carries
 * GridController and MatchController. Templates for the tile, the seven colour jewels, the
 * dropper, on-screen text and goal results are built under the prefabs transform and passed to
 * components as references. Components are filled from string and value pairs, so an object must
 * exist before the component that points at it is added.
 */
using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Listed in piece type order: entry i is the prefab for Type i+1. This is the same order as
    /// Board's G B P O R W Y letters, so reordering it changes which colour each type shows.
    /// </summary>
    private static readonly string[] Colours = { "Green", "Blue", "Purple", "Orange", "Red", "White", "Yellow" };

    public static void LevelScene()
    {
        Transition();
        Transform prefabs = Prefabs();
        Transform canvas = Canvas("LevelCanvas").transform;
        Add<TMP_Text>(Obj("Coins", canvas, -400, 900, "Coins"));
        TMP_Text moves = Text("Moves", canvas, y: 800);
        Transform goals = Obj("Goals", canvas, 300, 800).transform;
        Transform textsTop = Obj("TextsTop", canvas, 0, 500).transform;
        Transform textsBottom = Obj("TextsBottom", canvas, 0, -500).transform;
        Image boardBackground = Image("BoardBackground", canvas);

        // Board finds the grid through this tag to print and touch the board. The Tiles and Pieces
        // children are passed below as the parents for tiles and pieces.
        GameObject grid = Obj("Grid", tag: "GridController");
        Transform tiles = Obj("Tiles", grid.transform).transform;
        Transform pieces = Obj("Pieces", grid.transform).transform;
        // Starts inactive. Its Animator is created inline so the same one is handed to Vase.
        GameObject vase = Obj("Vase", canvas, active: false);
        Add<Vase>(vase, "vaseBottomTarget", Obj("VaseBottom", vase.transform, 0, -200).transform, "animator", Add<Animator>(vase));
        GameObject text = Obj("TextOnScreen", prefabs);
        Add<TextOnScreen>(text, "cg", Add<CanvasGroup>(text), "anim", Add<Animator>(text));
        Text("Word", text.transform, locationId: "");
        SkeletonAnimation vampire = Add<SkeletonAnimation>(Obj("Vampire", canvas));

        GameObject win = FinalPanel("WinPanel", canvas, prefabs);
        GameObject lose = FinalPanel("LosePanel", canvas, prefabs);
        // The more-moves, tutorial, win and lose panels all start inactive with a CanvasGroup at
        // alpha 0, so Host's Active skips their buttons until they are shown.
        GameObject more = Obj("MoreMovesPanel", canvas, active: false);
        Add<CanvasGroup>(more, "alpha", 0f);
        GameObject tutorial = Obj("Tutorial", canvas, active: false);
        TutorialPanel tutorialPanel = Add<TutorialPanel>(tutorial, "cg", Add<CanvasGroup>(tutorial, "alpha", 0f),
            "descText", Text("TutorialText", tutorial.transform, locationId: ""), "itemImage", Image("TutorialImage", tutorial.transform));
        Button("CloseTutorial", tutorial.transform, tutorialPanel, "ClosePanel");
        Transform powers = Obj("Powers", canvas, 0, -800).transform;

        // Index i of piecesPrefabs is Colours[i] with Type i+1; for example, index 0 is Green with
        // type 1. Type.NONE is left for the dropper, which has its own field. The goal lists start
        // empty, and the vampire gets two idle, two wow and one sad animation.
        GridController controller = Add<GridController>(grid,
            "BackgroundTilesParent", tiles, "piecesParent", pieces, "BackGroundTilePrefab", TilePrefab(prefabs),
            "piecesPrefabs", Enumerable.Range(0, 7).Select(i => PiecePrefab(prefabs, Colours[i], (PieceController.Type)(i + 1), PieceController.SpecialType.NONE)).ToArray(),
            "dropper", PiecePrefab(prefabs, "Dropper", PieceController.Type.NONE, PieceController.SpecialType.DROPPER),
            "gap", 5f, "movesText", moves,
            "goals", Make<GridController.Goals>("goalPrefab", GoalPrefab(prefabs), "goalsParent", goals, "goalObjects", new List<GoalData>(), "goalCompleted", new List<bool>()),
            "vase", vase.GetComponent<Vase>(), "textOnScreenPrefab", text, "textOnScreenTopParent", textsTop, "textOnScreenBottomParent", textsBottom,
            "loseScreen", lose, "winScreen", win, "moreMovesScreen", more, "tutorial", tutorial,
            "vampireAnimation", vampire, "vampireAnimationIdle", Animations("idle", 2), "vampireAnimationWow", Animations("wow", 2),
            "vampireAnimationSad", Animations("sad", 1)[0], "powers", powers,
            "inGameMusic", Clip("levelMusic"), "gameStartSound", Clip("start"), "words", Clips("word", 3), "finalPanelClips", Clips("final", 2),
            "swapClips", Clips("swap", 2), "shuffleClip", Clip("shuffle"));
        // MatchController sits on the same Grid object as GridController.
        Add<MatchController>(grid, "matchClip", Clip("match"));

        // The more-moves panel gets the lose panel and the controller, and its three buttons call
        // BuyMoves, ClosePanel and ToMainMenu.
        MoreMovesPanel moreMoves = Add<MoreMovesPanel>(more, "coinsText", Text("Price", more.transform), "losePanel", lose, "gc", controller);
        Button("BuyMoves", more.transform, moreMoves, "BuyMoves");
        Button("NoThanks", more.transform, moreMoves, "ClosePanel");
        Button("Menu", more.transform, moreMoves, "ToMainMenu");

        // Creates three booster buttons, Power0 to Power2. Each title's CanvasGroup starts at
        // alpha 0, and all three share the Powers parent and the board background image.
        for (int i = 0; i < 3; i++)
        {
            Button button = Button("Power" + i, powers);
            TMP_Text title = Text("BoosterTitle", button.transform, locationId: "");
            Add<TitleText>(title.gameObject, "cg", Add<CanvasGroup>(title.gameObject, "alpha", 0f));
            PowerInGame power = Add<PowerInGame>(button.gameObject,
                "sprites", BoosterSprites(), "bgSprts", BoosterBackgrounds(),
                "selectedPowersParent", powers, "gc", controller, "bgImage", button.GetComponent<Image>(), "image", Image("Icon", button.transform),
                "powerText", Text("BoosterText", button.transform, locationId: ""), "powerTtileText", title, "mapBgImage", boardBackground,
                "buttonClick", Clip("click"));
            // Clicking a booster button calls Select on its PowerInGame.
            On(button, power, "Select");
        }
    }

    /// <summary>
    /// Idle and chosen backgrounds for a booster button, used by both the level screen and the main
    /// menu.
    /// </summary>
    private static PowerObject.BgSprts BoosterBackgrounds() => Make<PowerObject.BgSprts>("idle", Sprite("idle"), "choosen", Sprite("choosen"));

    /// <summary>
    /// Sprites for the seven booster kinds, each looked up by its name.
    /// </summary>
    private static WheelObject.ObjSprts BoosterSprites()
        => Make<WheelObject.ObjSprts>("bomb", Sprite("bomb"), "hammer", Sprite("hammer"), "saw", Sprite("saw"), "slingshot", Sprite("slingshot"),
            "spectrum", Sprite("spectrum"), "tornado", Sprite("tornado"), "wand", Sprite("wand"));

    /// <summary>
    /// Names are the base plus an index: Animations("idle", 2) gives idle0 and idle1, and the sad
    /// animation takes only sad0.
    /// </summary>
    private static AnimationReferenceAsset[] Animations(string name, int count)
        => Enumerable.Range(0, count).Select(i => new AnimationReferenceAsset { name = name + i }).ToArray();

    /// <summary>
    /// Used for both the win and the lose panel, and each call makes its own GoalResult template.
    /// The Prize text sits at y 100 with a coin value of 5, and a ToMenu button calls ToMainMenu.
    /// </summary>
    private static GameObject FinalPanel(string name, Transform canvas, Transform prefabs)
    {
        GameObject panel = Obj(name, canvas, active: false);
        Add<CanvasGroup>(panel, "alpha", 0f);
        GameObject goal = Obj("GoalResult", prefabs);
        Add<GoalDataInPanel>(goal, "indexPointBgs", Sprites("point", 2), "bgSprites", Sprites("goalBg", 2), "spritesType", Sprites("goalType", 4),
            "spritesTypeOthers", Sprites("goalTile", 8), "spritesJewels", Sprites("goalJewel", 8),
            "image", Image("Icon", goal.transform), "bgImage", Add<Image>(goal), "pointImage", Image("Point", goal.transform));
        FinalPanel final = Add<FinalPanel>(panel, "levelText", Text("LevelTitle", panel.transform, locationId: "LevelKey"),
            "coinsText", Text("Prize", panel.transform, y: 100),
            "goals", Make<FinalPanel.Goals>("goalPrefab", goal, "goalsParent", Obj("GoalResults", panel.transform).transform),
            "coinPrefab", CoinPrefab(prefabs), "coinValue", 5);
        Button("ToMenu", panel.transform, final, "ToMainMenu");
        return panel;
    }

    /// <summary>The tile: shadow, destroy and line animators, arrow, two fall parts, then slime, cage, box, stone, pot and cake.</summary>
    private static GameObject TilePrefab(Transform prefabs)
    {
        // The shadow, destroy and line children each get an Animator. The arrow starts inactive,
        // and both fall parts get a SpriteRenderer and an Animator.
        GameObject tile = Obj("Tile", prefabs);
        foreach (string child in new[] { "Shadow", "DestroyEffect", "LineEffect" })
        {
            Add<Animator>(Obj(child, tile.transform));
        }
        GameObject arrow = Obj("Arrow", tile.transform, active: false);
        GameObject[] fall = new[] { "FallPart1", "FallPart2" }.Select(n =>
        {
            GameObject part = Obj(n, tile.transform);
            Add<SpriteRenderer>(part);
            Add<Animator>(part);
            return part;
        }).ToArray();
        // A local function, so every layer it builds is parented to this tile.
        TileInfo.SpecialTile Special(string kind)
        {
            // Each layer is an inactive child named after its kind. For example, Special("Slime")
            // uses the sprites SlimeFull, SlimeHalf and SlimeLast plus two part sprites, with an
            // empty partsEnd.
            SpriteRenderer renderer = Add<SpriteRenderer>(Obj(kind, tile.transform, active: false));
            return Make<TileInfo.SpecialTile>("specialRenderer", renderer, "specialFull", Sprite(kind + "Full"), "specialHalf", Sprite(kind + "Half"),
                "specialeLast", Sprite(kind + "Last"), "parts", Sprites(kind + "Part", 2), "partsEnd", new Sprite[0], "clip", Clip(kind));
        }
        // Board.Touch sends OnMouseDown to a tile without a jewel only while this collider is
        // enabled.
        Add<BoxCollider2D>(tile);
        Add<SpriteMask>(tile);
        Add<SpriteRenderer>(tile, "sprite", Sprite("tile"));
        // The layer order here, slime to cake, is the order Board.Cell checks, and Board.Cell
        // prints only the first special layer it finds.
        Add<TileInfo>(tile, "Arrow", arrow, "FallPart1", fall[0], "FallPart2", fall[1],
            "slime", Special("Slime"), "cage", Special("Cage"), "box", Special("Box"), "stone", Special("Stone"), "pot", Special("Pot"), "cake", Special("Cake"));
        return tile;
    }

    private static GameObject PiecePrefab(Transform prefabs, string name, PieceController.Type type, PieceController.SpecialType special)
    {
        GameObject piece = Obj(name, prefabs);
        // Board.Touch sends its mouse events to this piece. The sprite is looked up by the
        // prefab's name, such as Green or Dropper.
        Add<BoxCollider2D>(piece);
        Add<SpriteRenderer>(piece, "sprite", Sprite(name));
        // Board.Cell reads this Animator's state to mark a jewel whose hint is showing. Every
        // piece, colour or dropper, gets the same special sprites and sounds.
        Add<PieceController>(piece, "type", type, "specType", special, "animator", Add<Animator>(piece),
            "sprites", Make<PieceController.SpecialSprites>("colorBomb", Sprite("colorBomb"), "bombV", Sprite("bombV"), "bombH", Sprite("bombH"), "bomb", Sprite("bomb")),
            "destroyClip", Clip("destroy"), "createBombClips", Clips("createBomb", 3));
        return piece;
    }
}
