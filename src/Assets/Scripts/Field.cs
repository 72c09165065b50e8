/*
 * Runs the game board: a 5 x 10 x 5 grid of pre-made cubes whose active state marks filled cells,
 * plus one falling BlockSet piece whose grid offset is bpos. A repeating timer calls TimeEvent,
 * which lowers the piece, or, when it cannot drop, copies its cells into the grid, clears full
 * layers, updates score and bombs, and respawns the piece. Update acts once per key press, moves
 * the piece relative to the camera's yaw, and tests rotations on the piece's dummy flags before
 * applying them. IsMove and IsDummyMove share the same bounds and overlap rules, and grid lookups
 * go through PosToOrder.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Field : MonoBehaviour
{
    public GameObject block;
    public List<GameObject> list_block;
    public BlockSet blockSet;
    public GameObject scoreObject;
    public GameObject bombObject;
    public AudioClip sndRotate;
    public AudioClip sndPut;
    public AudioClip sndErase;
    public AudioClip sndBomb;
    /// <summary>
    /// Grid size in cells; list_block holds 5 * 10 * 5 = 250 cubes.
    /// </summary>
    private const int FIELD_X = 5;
    private const int FIELD_Y = 10;
    private const int FIELD_Z = 5;

    /// <summary>
    /// Whether each key was held on the previous frame, so an action fires once per press rather
    /// than every frame.
    /// </summary>
    private bool keyW;
    private bool keyA;
    private bool keyS;
    private bool keyD;
    private bool keyE;
    private bool keyQ;
    private bool keyB;
    private bool keySpace;
    /// <summary>
    /// Offset of the piece's local 3x3x3 origin in field cells; kept as floats but cast to int
    /// wherever it is used.
    /// </summary>
    private Vector3 bpos;
    private BlockSet bs;

    private int score;
    private int bomb;

    private AudioSource audioSource;
    /// <summary>
    /// The project's own Camera script on the "Main Camera" object; only its transform's yaw is
    /// read.
    /// </summary>
    private Camera cam;
    GameObject camobj;


    void Start()
    {
        // Spawn offset (1, 10, 1) puts the piece's bottom layer at y = 10, just above the field's
        // top layer.
        bpos.x = 1;
        bpos.y = FIELD_Y;
        bpos.z = 1;

        score = 0;
        bomb = 3;

        //テンプレのブロックを非表示にしておく
        block.SetActive(false);
        audioSource = GetComponent<AudioSource>();
        camobj = GameObject.Find("Main Camera");
        cam = camobj.GetComponent<Camera>();

        int n = 0;
        for (int i = 0; i < FIELD_Y; i++)
        {
            for (int k = 0; k < FIELD_Z; k++)
            {

                for (int j = 0; j < FIELD_X; j++)
                {
                    if (PosToOrder(j,i,k)==-1)
                    {
                        Debug.Log("PosToOrder Error!");
                        return;
                    }
                    // Loop order x, then z, then y makes n equal PosToOrder(j, i, k) = j + 5k +
                    // 25i, which later lookups rely on.
                    list_block.Add(Instantiate(block, new Vector3(j, i, k), transform.rotation));
                    list_block[n].SetActive(false);
                    n++;
                }
            }
        }

        //ブロックセットの生成、更新開始
        bs = Instantiate(blockSet, new Vector3(5,10,1), transform.rotation);

        InvokeRepeating("TimeEvent", 1f, 2f);
    }
    void TimeEvent()
    {
        // Lowers the piece one cell on trial; the step is undone below when the new position is
        // blocked.
        bpos.y -= 1;

        if (IsMove((int)bpos.x, (int)bpos.y, (int)bpos.z))
        {
            bs.Block_Move((int)bpos.x, (int)bpos.y, (int)bpos.z);
        }
        else
        {
            bpos.y += 1;
            // Locking: each active cube is copied into the grid cell it occupies at the last valid
            // offset.
            List<Vector3> keylist = bs.GetActiveBlockArray((int)bpos.x, (int)bpos.y, (int)bpos.z);
            for (int i = 0; i < keylist.Count; ++i)
            {
                int lb = PosToOrder((int)keylist[i].x, (int)keylist[i].y, (int)keylist[i].z);
                // A cell at y >= 10 has no grid cube, so a piece that locks while still reaching
                // above the field ends the game.
                if (lb != -1)
                {
                    list_block[lb].SetActive(true);
                    list_block[lb].GetComponent<Renderer>().material.color = bs.cr;
                    audioSource.PlayOneShot(sndPut);
                }
                else
                {
                    //ゲームオーバー
                    for (int k = 0;k<FIELD_Y;++k)
                    {
                        // Each RemoveStep(0) shifts the stack down one layer and empties the top,
                        // so FIELD_Y calls clear the whole grid.
                        RemoveStep(0);
                    }
                    //とりあえずスコアをクリアしておく
                    score = 0;
                    bomb = 3;
                }
            }
            int tm = 0;
            for (int f =0; f< FIELD_Y; ++f)
            {
                if (IsFilledStep(f))
                {
                    RemoveStep(f);
                    // After a removal the layers above have moved down into f, so f is checked
                    // again.
                    f--;
                    tm++;
                }
            }
            if (tm > 0)
            {
                // Clearing tm layers scores tm squared times 1000 and adds tm - 1 bombs; e.g. 2
                // layers give 4000 points and 1 bomb.
                score += tm * tm * 1000;
                bomb += (tm - 1);
                audioSource.PlayOneShot(sndErase);
            }
            // Respawn at (1, 10, 2); the piece is moved first, then Block_New picks a shape,
            // replacing any rotation of the old one.
            bpos.y = FIELD_Y;
            bpos.x = 1;
            bpos.z = 2;
            bs.Block_Move((int)bpos.x, (int)bpos.y, (int)bpos.z);
            bs.Block_New();
        }
        UpdateUI();
    }
    void UpdateUI()
    {
        Text ScoreText = scoreObject.GetComponent<Text>();
        Text BombText = bombObject.GetComponent<Text>();
        ScoreText.text = "score:" + score;
        BombText.text = "bomb:" + bomb;
    }

    void Update()
    {
        Vector3 tempPos = bpos;

        if (Input.GetKey(KeyCode.UpArrow) || (Input.GetKey(KeyCode.W)))
        {
            if (keyW == false)
            {
                // Camera yaw in degrees (0 to 360) picks the field axis that forward maps to; e.g.
                // at 180 the view is reversed and W lowers z. A boundary angle such as 45 takes
                // the first branch that matches.
                float camRot = cam.transform.localRotation.eulerAngles.y;

                if (camRot <= 45 || camRot >= 315)
                    bpos.z += 1f;
                else if (camRot <= 315 && camRot >= 225)
                    bpos.x -= 1f;
                else if (camRot <= 225 && camRot >= 135)
                    bpos.z -= 1f;
                else if (camRot <= 135 && camRot >= 45)
                    bpos.x += 1f;

                if (IsMove((int)bpos.x, (int)bpos.y, (int)bpos.z))
                {
                    bs.Block_Move((int)bpos.x, (int)bpos.y, (int)bpos.z);
                }
                else
                {
                    bpos = tempPos;
                }
            }
            keyW = true;
        }
        else
        {
            keyW = false;
        }
        if (Input.GetKey(KeyCode.DownArrow) || (Input.GetKey(KeyCode.S)))
        {
            if (keyS == false)
            {
                float camRot = cam.transform.localRotation.eulerAngles.y;

                if (camRot <= 45 || camRot >= 315)
                    bpos.z -= 1f;
                else if (camRot <= 315 && camRot >= 225)
                    bpos.x += 1f;
                else if (camRot <= 225 && camRot >= 135)
                    bpos.z += 1f;
                else if (camRot <= 135 && camRot >= 45)
                    bpos.x -= 1f;

                if (IsMove((int)bpos.x, (int)bpos.y, (int)bpos.z))
                {
                    bs.Block_Move((int)bpos.x, (int)bpos.y, (int)bpos.z);
                }
                else
                {
                    bpos = tempPos;
                }
            }
            keyS = true;
        }
        else
        {
            keyS = false;
        }
        // Left and right use the axis perpendicular to forward for the same yaw ranges.
        if (Input.GetKey(KeyCode.LeftArrow) || (Input.GetKey(KeyCode.A)))
        {
            if (keyA == false)
            {
                float camRot = cam.transform.localRotation.eulerAngles.y;

                if (camRot <= 45 || camRot >= 315)
                    bpos.x -= 1f;
                else if (camRot <= 315 && camRot >= 225)
                    bpos.z -= 1f;
                else if (camRot <= 225 && camRot >= 135)
                    bpos.x += 1f;
                else if (camRot <= 135 && camRot >= 45)
                    bpos.z += 1f;
                if (IsMove((int)bpos.x, (int)bpos.y, (int)bpos.z))
                {
                    bs.Block_Move((int)bpos.x, (int)bpos.y, (int)bpos.z);
                }
                else
                {
                    bpos = tempPos;
                }
            }
            keyA = true;
        }
        else
        {
            keyA = false;
        }
        if (Input.GetKey(KeyCode.RightArrow) || (Input.GetKey(KeyCode.D)))
        {
            if (keyD == false)
            {
                float camRot = cam.transform.localRotation.eulerAngles.y;

                if (camRot <= 45 || camRot >= 315)
                    bpos.x += 1f;
                else if (camRot <= 315 && camRot >= 225)
                    bpos.z += 1f;
                else if (camRot <= 225 && camRot >= 135)
                    bpos.x -= 1f;
                else if (camRot <= 135 && camRot >= 45)
                    bpos.z -= 1f;

                if (IsMove((int)bpos.x, (int)bpos.y, (int)bpos.z))
                {
                    bs.Block_Move((int)bpos.x, (int)bpos.y, (int)bpos.z);
                }
                else
                {
                    bpos = tempPos;
                }
            }
            keyD = true;
        }
        else
        {
            keyD = false;
        }
        if (Input.GetKey(KeyCode.E))
        {
            if (keyE == false)
            {
                // The rotated shape is computed into the dummy flags first; the real rotation runs
                // only if those cells fit at the current offset, otherwise the press does nothing.
                bs.DummyRotateY();
                if (IsDummyMove((int)bpos.x, (int)bpos.y, (int)bpos.z))
                {
                    bs.RotateY();
                    audioSource.PlayOneShot(sndRotate);
                }
            }
            keyE = true;
        }
        else
        {
            keyE = false;
        }
        if (Input.GetKey(KeyCode.Q))
        {
            if (keyQ == false)
            {
                // Same test-then-apply order for the x-axis rotation.
                bs.DummyRotateX();
                if (IsDummyMove((int)bpos.x, (int)bpos.y, (int)bpos.z))
                {
                    bs.RotateX();
                    audioSource.PlayOneShot(sndRotate);
                }
            }
            keyQ = true;
        }
        else
        {
            keyQ = false;
        }
        if (Input.GetKey(KeyCode.B))
        {
            // A bomb removes the four bottom layers, shifting everything above down four cells,
            // and needs at least one bomb in stock.
            if (keyB == false && bomb>0)
            {
                for(int n=0; n<4; ++n)
                {
                    RemoveStep(0);
                }
                bomb--;
                audioSource.PlayOneShot(sndBomb);
                // The UI is refreshed at once instead of waiting for the next timer step.
                UpdateUI();
            }
            keyB = true;
        }
        else
        {
            keyB = false;
        }
        if (Input.GetKey(KeyCode.Space))
        {
            if(keySpace==false)
            {
                // One press runs a full timer step right away: a one-cell drop or a lock.
                TimeEvent();
            }
            keySpace = true;
        }
        else
        {
            keySpace = false;
        }
        if(Input.GetKey(KeyCode.Escape))
        {
            //アプリケーション終了
            Application.Quit();
        }

    }

    /// <summary>
    /// Flattens (x, y, z) to x + 5z + 25y, e.g. (2, 3, 1) gives 2 + 5 + 75 = 82; returns -1 only at
    /// or past an upper bound, so callers must rule out negative coordinates.
    /// </summary>
    int PosToOrder(int x,int y,int z)
    {
        int ret = 0;
        if (x >= FIELD_X || y >= FIELD_Y || z >= FIELD_Z) return -1;

        ret += x;
        ret += z * FIELD_X;
        ret += y * FIELD_X * FIELD_Z;

        return ret;
    }
    public bool IsMove(int mx, int my, int mz)
    {
        List<Vector3> keylist = bs.GetActiveBlockArray(mx, my, mz);
        for (int i = 0; i < keylist.Count; ++i)
        {
            if ((keylist[i].x < 0) || (keylist[i].x >= FIELD_X)) return false;

            // y may reach 14 (FIELD_Y + FIELD_X - 1), so a piece can sit partly above the field,
            // as it does at spawn.
            if ((keylist[i].y < 0) || (keylist[i].y >= FIELD_Y + FIELD_X)) return false;

            if ((keylist[i].z < 0) || (keylist[i].z >= FIELD_Z)) return false;

            // Cells above the field give -1 and skip the overlap test; cells inside must be empty.
            int lb = PosToOrder((int)keylist[i].x, (int)keylist[i].y, (int)keylist[i].z);
            if (lb != -1)
            {
                if (list_block[lb].activeInHierarchy == true) return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Same rules as IsMove, applied to the dummy-rotated shape.
    /// </summary>
    public bool IsDummyMove(int mx, int my, int mz)
    {
        List<Vector3> keylist = bs.GetDummyBlockArray(mx, my, mz);
        for (int i = 0; i < keylist.Count; ++i)
        {
            if ((keylist[i].x < 0) || (keylist[i].x >= FIELD_X)) return false;

            if ((keylist[i].y < 0) || (keylist[i].y >= FIELD_Y + FIELD_X)) return false;

            if ((keylist[i].z < 0) || (keylist[i].z >= FIELD_Z)) return false;

            int lb = PosToOrder((int)keylist[i].x, (int)keylist[i].y, (int)keylist[i].z);
            if (lb != -1)
            {
                if (list_block[lb].activeInHierarchy == true) return false;
            }
        }
        return true;
    }
    /// <summary>
    /// True when all 25 cells of layer y are active; y must be 0 to 9, since a -1 from PosToOrder
    /// is no valid index.
    /// </summary>
    public bool IsFilledStep(int y)
    {
        for (int z = 0; z < FIELD_Z; ++z)
        {
            for (int x = 0;x < FIELD_X; ++x)
            {
                int lb = PosToOrder(x, y, z);
                if (list_block[lb].activeInHierarchy == false) return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Deletes layer y by copying each layer above it, color included, one cell down, then emptying
    /// the top layer; e.g. RemoveStep(3) moves layers 4..9 to 3..8 and clears 9.
    /// </summary>
    public bool RemoveStep(int y)
    {
        for (int h = y; h < FIELD_Y - 1; ++h)
        {
            for (int z = 0; z < FIELD_Z; ++z)
            {
                for (int x = 0; x < FIELD_X; ++x)
                {
                    int lb = PosToOrder(x, h, z);
                    int sb = PosToOrder(x, h + 1, z);
                    list_block[lb].SetActive(list_block[sb].activeInHierarchy);
                    list_block[lb].GetComponent<Renderer>().material.color = list_block[sb].GetComponent<Renderer>().material.color;
                }
            }
        }
        for (int z = 0; z < FIELD_Z; ++z)
        {
            for (int x = 0; x < FIELD_X; ++x)
            {
                int lb = PosToOrder(x, FIELD_Y - 1, z);
                list_block[lb].SetActive(false);
            }
        }
        return true;
    }
}
