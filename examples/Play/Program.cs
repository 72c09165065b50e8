// The host's part, in place of Unity (stubs/UnityEngine): loads the scene, runs a frame of 0.5 s for each
// line read, with the keys that the line names held, and prints a text view in place of the renderer.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Each line read is one frame of this length. The tests count time in the same frames, so
    /// changing it moves the frames at which the timer steps the piece down.
    /// </summary>
    public const float FrameTime = 0.5f;

    /// <summary>
    /// Color is a record struct, so lookup needs all four components to match exactly; any other
    /// colour is shown as '#'.
    /// </summary>
    static readonly Dictionary<Color, char> Initials = new Dictionary<Color, char>
    {
        [Color.red] = 'R', [Color.yellow] = 'Y', [Color.blue] = 'B', [Color.cyan] = 'C', [Color.magenta] = 'M',
    };

    public static void Main()
    {
        var field = LoadScene();
        for (var line = Console.ReadLine(); line != null; line = Console.ReadLine())
        {
            // The frame runs before the view is printed, so each printed view already shows the
            // effect of that line's keys.
            Player.Frame(FrameTime, Keys(line));
            Console.Write(View(field));
            // The view of the quitting frame is still printed, and no further line is read after
            // Escape.
            if (Player.hasQuit) break;
        }
    }

    // The scene: the camera, the field's template block, the block and BlockSet prefabs, the two texts and the field.
    public static Field LoadScene()
    {
        Player.LoadScene();
        new GameObject("Main Camera").AddComponent<Camera>();
        // Asset takes the prefabs out of the scene, so they never start or update and View never
        // draws them.
        var blockSet = Player.Asset(new GameObject("BlockSet")).AddComponent<BlockSet>();
        blockSet.block2 = Player.Asset(NewBlock());
        blockSet.list_dummy = new List<bool>();
        var fieldObject = new GameObject("Field");
        fieldObject.AddComponent<AudioSource>();
        var field = fieldObject.AddComponent<Field>();
        field.block = NewBlock();
        field.list_block = new List<GameObject>();
        field.blockSet = blockSet;
        field.scoreObject = new GameObject("Score").AddComponent<Text>().gameObject;
        field.bombObject = new GameObject("Bomb").AddComponent<Text>().gameObject;
        field.sndRotate = new AudioClip { name = "rotate" };
        field.sndPut = new AudioClip { name = "put" };
        field.sndErase = new AudioClip { name = "erase" };
        field.sndBomb = new AudioClip { name = "bomb" };
        return field;
    }

    static GameObject NewBlock()
    {
        var block = new GameObject("Block");
        block.AddComponent<Renderer>();
        block.AddComponent<Block>();
        return block;
    }

    static List<KeyCode> Keys(string line)
    {
        var keys = new List<KeyCode>();
        foreach (var word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            // TryParse also accepts numbers such as "99" as a KeyCode, so IsDefined drops values
            // with no name. Matching ignores case, so "escape" and "Escape" both work.
            if (Enum.TryParse(word, true, out KeyCode key) && Enum.IsDefined(key)) keys.Add(key);
            else Console.WriteLine("not a key: " + word);
        }
        return keys;
    }

    // The texts and the camera's yaw, then one line a layer from y = 14 down to 0: the rows z = 0..4 of cells x = 0..4.
    static string View(Field field)
    {
        var cells = new char[15, 5, 5];
        foreach (var o in Player.objects)
        {
            var renderer = o.GetComponent<Renderer>();
            if (!o.activeInHierarchy || renderer == null) continue;
            // Positions are rounded because turned blocks land a little off whole numbers.
            int x = (int)Math.Round(o.transform.position.x), y = (int)Math.Round(o.transform.position.y), z = (int)Math.Round(o.transform.position.z);
            // Cells are indexed [y, z, x]. Blocks outside the 5 x 15 x 5 box are left out, and a
            // later block in the same cell overwrites an earlier one.
            if (x >= 0 && x < 5 && y >= 0 && y < 15 && z >= 0 && z < 5) cells[y, z, x] = Initials.GetValueOrDefault(renderer.material.color, '#');
        }
        var yaw = GameObject.Find("Main Camera").transform.localRotation.eulerAngles.y;
        var view = new StringBuilder($"{field.scoreObject.GetComponent<Text>().text} {field.bombObject.GetComponent<Text>().text} yaw:{Math.Round(yaw)}\n");
        for (int y = 14; y >= 0; y--)
        {
            view.Append(y.ToString("00"));
            for (int z = 0; z < 5; z++)
            {
                view.Append(' ');
                // An empty cell holds '\0' and prints as '.'. For example, y = 3 with nothing in
                // it prints "03 ..... ..... ..... ..... .....".
                for (int x = 0; x < 5; x++) view.Append(cells[y, z, x] == '\0' ? '.' : cells[y, z, x]);
            }
            view.Append('\n');
        }
        return view.ToString();
    }
}
