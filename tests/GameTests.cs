using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The stand-in keeps the scene in statics: one test at a time, each from a freshly loaded scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads the scene as examples/Play does and runs its first frame (0.5 s): the piece is random,
// so every test holds for any of the five shapes. The piece starts at the top, over the column x = 2, z = 2,
// and the timer steps it down at the frames 3, 7, 11, ...
public class GameTests
{
    readonly StringWriter output = new StringWriter();
    readonly Field field;
    readonly BlockSet piece;

    public GameTests()
    {
        // Sounds and log lines go to the console, so redirecting it here lets Count read back what
        // this test printed.
        System.Console.SetOut(output);
        field = Program.LoadScene();
        Frame();
        // The prefab BlockSet is taken out of the scene by Asset, so the only BlockSet left is the
        // falling piece; Single throws if there is none or more than one.
        piece = Player.objects.Select(o => o.GetComponent<BlockSet>()).Single(b => b != null);
    }

    [Fact]
    public void StartBuildsTheHiddenFieldAndShowsAPieceAtTheTop()
    {
        // The field keeps one hidden block per cell: 5 columns by 10 layers by 5 rows, 250 in all,
        // indexed as At shows.
        Assert.Equal(5 * 10 * 5, field.list_block.Count);
        Assert.Empty(Settled());
        Assert.False(field.block.activeInHierarchy);
        var start = Piece();
        Assert.InRange(start.Count, 3, 4);
        Assert.All(start, c => Assert.True(c.y >= 10));
        Assert.Contains(piece.cr, new[] { Color.yellow, Color.red, Color.blue, Color.cyan, Color.magenta });
        Assert.All(piece.list_block.Where(b => b.activeInHierarchy), b => Assert.Equal(piece.cr, ColourOf(b)));

        // Frames 2 and 3: the timer's first step comes at frame 3.
        Frame();
        Frame();
        Assert.Equal(Shift(start, 0, -1, 0), Piece());
        Assert.Equal("score:0", TextOf(field.scoreObject));
        Assert.Equal("bomb:3", TextOf(field.bombObject));
    }

    [Fact]
    public void PieceStepsDownEveryTwoSeconds()
    {
        var start = Piece();
        // Frames 2 to 6 take in the step at frame 3 only; frame 7 brings the second.
        for (int frame = 2; frame <= 6; frame++) Frame();
        Assert.Equal(Shift(start, 0, -1, 0), Piece());
        Frame();
        Assert.Equal(Shift(start, 0, -2, 0), Piece());
    }

    [Fact]
    public void MoveKeysMoveThePieceOneCell()
    {
        var start = Piece();
        // Each move is measured from the start, so every key is undone by the next one: D and
        // RightArrow are +x, A and LeftArrow -x, W and UpArrow +z, S and DownArrow -z.
        var moves = new[]
        {
            (KeyCode.D, 1, 0), (KeyCode.LeftArrow, 0, 0), (KeyCode.RightArrow, 1, 0), (KeyCode.A, 0, 0),
            (KeyCode.W, 0, 1), (KeyCode.DownArrow, 0, 0), (KeyCode.UpArrow, 0, 1), (KeyCode.S, 0, 0),
        };
        foreach (var (key, dx, dz) in moves)
        {
            Press(key);
            AssertMoved(start, dx, dz);
        }
    }

    // E turns about the column x = 2, z = 2; Q about the row y = 11, z = 2, and then the timer steps down.
    [Fact]
    public void EAndQTurnThePieceWithTheRotateSound()
    {
        var start = Piece();
        Frame(KeyCode.E);
        // A quarter turn about x = 2, z = 2 sends (x, y, z) to (z, y, 4 - x), so a cell (3, 11, 2)
        // goes to (2, 11, 1).
        var turned = Sorted(start.Select(c => (c.z, c.y, 4 - c.x)));
        Assert.Equal(turned, Piece());
        Frame(KeyCode.Q);
        // Q is pressed at frame 3, so the turn about y = 11, z = 2, which sends (x, y, z) to (x, z
        // + 9, 13 - y), is followed by the timer's step of -1 in y.
        Assert.Equal(Sorted(turned.Select(c => (c.x, c.z + 9 - 1, 13 - c.y))), Piece());
        Assert.Equal(2, Count("sound: rotate"));
    }

    [Fact]
    public void SpaceStepsThePieceDownAtOnce()
    {
        var start = Piece();
        // Frame 2, before the timer's first step, so the one cell down is Space's alone.
        Frame(KeyCode.Space);
        Assert.Equal(Shift(start, 0, -1, 0), Piece());
    }

    [Fact]
    public void LandedPieceSettlesInItsColourAndANewOneSpawns()
    {
        var start = Piece();
        var colour = piece.cr;
        Drop();
        // The piece falls straight down its starting column, so it settles as its starting cells
        // moved down onto the floor.
        Assert.Equal(OnFloor(start), Settled());
        Assert.All(field.list_block.Where(b => b.activeInHierarchy), b => Assert.Equal(colour, ColourOf(b)));
        Assert.True(Count("sound: put") > 0);
        Assert.All(Piece(), c => Assert.True(c.y >= 10));
    }

    [Fact]
    public void FullLayerIsClearedAndScores()
    {
        var start = Piece();
        // The piece lands on the full layer at y = 1; clearing layer 0 brings it down onto the
        // floor.
        FillLayer(0);
        Drop();
        Assert.Equal(OnFloor(start), Settled());
        Assert.Equal("score:1000", TextOf(field.scoreObject));
        Assert.Equal("bomb:3", TextOf(field.bombObject));
        Assert.Equal(1, Count("sound: erase"));
    }

    [Fact]
    public void PieceSettlingAboveTheFieldEndsTheGame()
    {
        FillLayer(0);
        Drop();
        // The bomb clears the settled piece, leaving the field empty for the layer at y = 9.
        Press(KeyCode.B);
        Assert.Equal("score:1000", TextOf(field.scoreObject));
        Assert.Equal("bomb:2", TextOf(field.bombObject));
        FillLayer(9);
        // One gap keeps layer 9 from being full, so it is not cleared and the next piece must
        // settle at y 10 or above.
        At(0, 9, 0).SetActive(false);
        Drop();
        Assert.Empty(Settled());
        Assert.Equal("score:0", TextOf(field.scoreObject));
        Assert.Equal("bomb:3", TextOf(field.bombObject));
    }

    [Fact]
    public void BombRemovesTheFourLowestLayers()
    {
        Settle(0, 0, 0, Color.red);
        Settle(2, 4, 3, Color.cyan);
        Frame(KeyCode.B);
        // The bomb clears layers 0 to 3, and the cyan block from y = 4 comes down four layers,
        // keeping its colour.
        Assert.Equal(new List<(int, int, int)> { (2, 0, 3) }, Settled());
        Assert.Equal(Color.cyan, ColourOf(At(2, 0, 3)));
        Assert.Equal("bomb:2", TextOf(field.bombObject));
        Assert.Equal(1, Count("sound: bomb"));
    }

    // 46 frames are 23 s, in which the first piece lands and the next one waits at the top.
    [Fact]
    public void ShiftTurnsTheCameraAndTheMovesFollowIt()
    {
        // Holding LeftShift turns the camera by one degree a frame, so 46 frames give a yaw of 46.
        for (int frame = 0; frame < 46; frame++) Frame(KeyCode.LeftShift);
        Assert.Equal(46, Yaw());
        var before = Piece();
        Press(KeyCode.D);
        // Past 45 degrees D moves the piece along -z; back at 44 it moves along +x again.
        AssertMoved(before, 0, -1);
        Frame(KeyCode.RightShift);
        Frame(KeyCode.RightShift);
        Assert.Equal(44, Yaw());
        before = Piece();
        Press(KeyCode.D);
        AssertMoved(before, 1, 0);
    }

    [Fact]
    public void EscapeQuits()
    {
        var input = new StringReader("escape\nd\n");
        System.Console.SetIn(input);
        // Main reloads the scene itself; Escape quits in the first frame, so the line "d" is never
        // read.
        Program.Main();
        Assert.Equal("d", input.ReadLine());
    }

    [Fact]
    public void MovesIntoAWallOrASettledBlockAreRefused()
    {
        var start = Piece();
        Press(KeyCode.D);
        Press(KeyCode.D);
        // The second D is refused, since after one step every shape reaches the wall at x = 4.
        AssertMoved(start, 1, 0);

        Press(KeyCode.Space);
        Press(KeyCode.Space);
        Press(KeyCode.Space);
        var before = Piece();
        // Red blocks go into each cell the piece would enter on a step of -z, so S is refused.
        foreach (var c in Shift(before, 0, 0, -1).Except(before)) Settle(c.x, c.y, c.z, Color.red);
        Press(KeyCode.S);
        AssertMoved(before, 0, 0);
    }

    [Fact]
    public void TurnsThroughAWallOrASettledBlockAreRefused()
    {
        Press(KeyCode.S);
        Press(KeyCode.S);
        var atWall = Piece();
        Press(KeyCode.E);
        AssertMoved(atWall, 0, 0);

        Press(KeyCode.W);
        Press(KeyCode.W);
        var before = Piece();
        // The same quarter turn as E's, (x, y, z) to (z, y, 4 - x); blocks in the cells it would
        // newly fill make the turn refused.
        foreach (var c in before.Select(c => (x: c.z, c.y, z: 4 - c.x)).Except(before)) Settle(c.x, c.y, c.z, Color.red);
        Press(KeyCode.E);
        AssertMoved(before, 0, 0);
        Assert.Equal(0, Count("sound: rotate"));
    }

    [Fact]
    public void TwoFullLayersScore4000AndABombAndTheLayersAboveComeDownInTheirColours()
    {
        var start = Piece();
        var colour = piece.cr;
        FillLayer(0);
        FillLayer(1);
        Settle(0, 2, 0, Color.red);
        Settle(4, 2, 4, Color.cyan);
        Drop();
        var onFloor = OnFloor(start);
        // Two full layers are cleared, so the red and cyan blocks at y = 2 come down to y = 0
        // beside the piece.
        Assert.Equal(Sorted(onFloor.Append((0, 0, 0)).Append((4, 0, 4))), Settled());
        Assert.Equal(Color.red, ColourOf(At(0, 0, 0)));
        Assert.Equal(Color.cyan, ColourOf(At(4, 0, 4)));
        Assert.All(onFloor, c => Assert.Equal(colour, ColourOf(At(c.x, c.y, c.z))));
        Assert.Equal("score:4000", TextOf(field.scoreObject));
        // Two layers score 4000 against one layer's 1000, and they add one bomb to the three.
        Assert.Equal("bomb:4", TextOf(field.bombObject));
    }

    [Fact]
    public void BombWithNoneLeftDoesNothing()
    {
        Press(KeyCode.B);
        Press(KeyCode.B);
        Press(KeyCode.B);
        Settle(1, 0, 1, Color.red);
        // The fourth B finds no bombs left: the block stays and no bomb sound follows.
        Frame(KeyCode.B);
        Assert.Equal(new List<(int, int, int)> { (1, 0, 1) }, Settled());
        Assert.Equal("bomb:0", TextOf(field.bombObject));
        Assert.Equal(3, Count("sound: bomb"));
    }

    [Fact]
    public void KeyHeldDownActsOnce()
    {
        var start = Piece();
        // W held over three frames moves the piece only once, which is why Press releases every
        // key with an empty frame.
        Frame(KeyCode.W);
        Frame(KeyCode.W);
        Frame(KeyCode.W);
        AssertMoved(start, 0, 1);
    }

    static void Frame(params KeyCode[] keys) => Player.Frame(Program.FrameTime, keys);

    /// <summary>
    /// Two frames: the key held, then released, so the next press counts as a new one.
    /// </summary>
    static void Press(KeyCode key)
    {
        Frame(key);
        Frame();
    }

    // Space, a frame apart, until a new piece spawns; it stops at once, before the timer moves the new piece.
    void Drop()
    {
        // A new piece is known by the "NewBlock" line it prints; Space goes only on every other
        // frame, as a held key acts once.
        int spawned = Count("NewBlock");
        for (int frame = 0; Count("NewBlock") == spawned; frame++)
        {
            Assert.True(frame < 40, "the piece never landed");
            if (frame % 2 == 0) Frame(KeyCode.Space);
            else Frame();
        }
    }

    // The piece's cells may have been stepped down by the timer meanwhile.
    void AssertMoved(List<(int x, int y, int z)> before, int dx, int dz)
    {
        var now = Piece();
        // The dy is read from the lowest cells before and after, so timer steps in between do not
        // fail the check.
        Assert.Equal(Shift(before, dx, now.Min(c => c.y) - before.Min(c => c.y), dz), now);
    }

    List<(int x, int y, int z)> Piece() => Cells(piece.list_block);

    List<(int x, int y, int z)> Settled() => Cells(field.list_block);

    static List<(int x, int y, int z)> Cells(IEnumerable<GameObject> blocks) =>
        Sorted(blocks.Where(b => b.activeInHierarchy).Select(b => ((int)b.transform.position.x, (int)b.transform.position.y, (int)b.transform.position.z)));

    static List<(int x, int y, int z)> Sorted(IEnumerable<(int x, int y, int z)> cells) => cells.OrderBy(c => c).ToList();

    static List<(int x, int y, int z)> Shift(List<(int x, int y, int z)> cells, int dx, int dy, int dz) =>
        cells.Select(c => (c.x + dx, c.y + dy, c.z + dz)).ToList();

    // The cells, stepped straight down until the lowest stands on the floor.
    static List<(int x, int y, int z)> OnFloor(List<(int x, int y, int z)> cells) => Shift(cells, 0, -cells.Min(c => c.y), 0);

    /// <summary>
    /// Layers are 25 apart and rows 5 apart: (2, 4, 3) is 2 + 15 + 100 = 117.
    /// </summary>
    GameObject At(int x, int y, int z) => field.list_block[x + z * 5 + y * 25];

    void Settle(int x, int y, int z, Color colour)
    {
        At(x, y, z).SetActive(true);
        At(x, y, z).GetComponent<Renderer>().material.color = colour;
    }

    void FillLayer(int y)
    {
        for (int z = 0; z < 5; z++)
            for (int x = 0; x < 5; x++) Settle(x, y, z, Color.blue);
    }

    static Color ColourOf(GameObject block) => block.GetComponent<Renderer>().material.color;

    static string TextOf(GameObject o) => o.GetComponent<Text>().text;

    static double Yaw() => System.Math.Round(GameObject.Find("Main Camera").transform.localRotation.eulerAngles.y);

    /// <summary>
    /// Only whole lines match, with a trailing carriage return trimmed, and the count covers
    /// everything printed since the constructor.
    /// </summary>
    int Count(string line) => output.ToString().Split('\n').Count(l => l.TrimEnd('\r') == line);
}
