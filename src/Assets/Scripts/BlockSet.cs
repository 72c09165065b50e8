/*
 * Builds a piece from 27 copies of one template cube laid out as a 3x3x3 grid, and shows a shape
 * by activating some of them. Each cube keeps its grid offset in list_basePos, and its index n
 * equals x + 3z + 9y; every pattern index and key table relies on this. Moving the piece
 * repositions all cubes by one offset, while rotating only permutes which cubes are active, so no
 * cube ever changes its cell. The Dummy rotations write the permuted flags to list_dummy instead,
 * so a caller can test the rotated shape through GetDummyBlockArray before applying the real
 * rotation.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlockSet : MonoBehaviour
{
    public GameObject block2;
    /// <summary>
    /// One cube per grid cell, in creation order; index n = x + 3z + 9y, e.g. cell (2, 1, 1) is 2 +
    /// 3 + 9 = 14.
    /// </summary>
    public List<GameObject> list_block;
    /// <summary>
    /// Grid offset of each cube, parallel to list_block; Block_Move and the Get methods add an
    /// offset to these.
    /// </summary>
    public List<Vector3> list_basePos;

    public Color cr;

    /// <summary>
    /// Occupancy flags from the last dummy rotation, parallel to list_block; Start adds one false
    /// per cube.
    /// </summary>
    public List<bool> list_dummy;

    void Start()
    {
        list_block = new List<GameObject>();
        list_basePos = new List<Vector3>();

        int n = 0;
        for (int i = 0; i < 3; i++)
        {
            for (int k = 0; k < 3;k++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // The innermost loop runs over x (j), then z (k), then y (i), which is what
                    // makes n = j + 3k + 9i.
                    list_block.Add(Instantiate(block2, new Vector3(j, i, k), transform.rotation));
                    list_block[n].SetActive(false);

                    //相対的な座標を保存
                    list_basePos.Add(new Vector3(j, i, k));
                    n++;

                    list_dummy.Add(false);
                }
            }
        }
        // The template is hidden once copied, so only the grid cubes show.
        block2.SetActive(false);

        Block_New();
        Block_Move(1, 10, 1);
    }

    void Update()
    {
        
    }

    public int Block_New()
    {
        Debug.Log("NewBlock");
        int n;
        // Range with int arguments excludes the maximum, so patternnum is 0 to 4.
        int patternnum = Random.Range(0, 5);

        cr = Color.red;
        for(n=0; n<3*3*3; n++)
        {
            list_block[n].SetActive(false);
        }
        // Indices map to cells via n = x + 3z + 9y: 12, 13 and 14 are the row (0..2, 1, 1) and 22
        // is (1, 2, 1) above its middle, so case 0 is a T; case 2 uses 4, 5, 13 and 14, a 2x2
        // square in the x-y plane.
        switch(patternnum)
        {
            case 0:
                list_block[12].SetActive(true);
                list_block[13].SetActive(true);
                list_block[14].SetActive(true);
                list_block[22].SetActive(true);
                cr = Color.yellow;
                break;

            case 1:
                list_block[12].SetActive(true);
                list_block[13].SetActive(true);
                list_block[14].SetActive(true);
                list_block[23].SetActive(true);
                cr = Color.red;
                break;

            case 2:
                list_block[4].SetActive(true);
                list_block[5].SetActive(true);
                list_block[13].SetActive(true);
                list_block[14].SetActive(true);
                cr = Color.blue;
                break;

            case 3:
                list_block[12].SetActive(true);
                list_block[13].SetActive(true);
                list_block[14].SetActive(true);
                cr = Color.cyan;
                break;

            case 4:
                list_block[4].SetActive(true);
                list_block[5].SetActive(true);
                list_block[12].SetActive(true);
                list_block[13].SetActive(true);
                cr = Color.magenta;
                break;
            case 5:
                break;

                default:
                break;
        }
        // Every cube gets the color, active or not, so cubes switched on later by a rotation match
        // the piece.
        for (n = 0; n < 3 * 3 * 3; n++)
        {
            list_block[n].GetComponent<Renderer>().material.color = cr;
        }
        return 1;
    }
    /// <summary>
    /// Places the grid so its local origin sits at (mx, my, mz); e.g. offset (1, 10, 1) puts cell
    /// (2, 0, 1) at (3, 10, 2).
    /// </summary>
    public void Block_Move(int mx,int my,int mz)
    {
        int n = 0;
        for (int i = 0; i < 3; i++)
        {
            for (int k = 0; k < 3; k++)
            {
                for (int j = 0; j < 3; j++)
                {
                    list_block[n].transform.position = new Vector3(list_basePos[n].x + mx, list_basePos[n].y + my, list_basePos[n].z + mz);
                    n++;
                }
            }
        }
    }

    /// <summary>
    /// Checks only active cubes, against local bounds of 0..3 on x and z and 0..15 on y; one cube
    /// out of range fails the whole move.
    /// </summary>
    public bool IsMove(int mx,int my,int mz)
    {
        Debug.Log(mx.ToString() + "," + my.ToString() + "," + mz.ToString());
        for (int i=0; i<3*3*3; ++i)
        {
            if (!list_block[i].activeInHierarchy) continue;
            if ((list_basePos[i].x + mx < 0) || (list_basePos[i].x + mx > 3)) return false;

            if ((list_basePos[i].y + my < 0) || (list_basePos[i].y + my > 15)) return false;

            if ((list_basePos[i].z + mz < 0) || (list_basePos[i].z + mz > 3)) return false;
            
        }
        return true;
    }
    /// <summary>
    /// Turns the shape a quarter turn about the x axis through the grid centre by copying active
    /// flags through a lookup table; cube positions stay as they are.
    /// </summary>
    public void RotateX()
    {
        List<bool> keylist = new List<bool>();
        int n;
        for (n = 0; n < 27; n++) keylist.Add(false);

        // key[n] is the source cell for cell n, giving new(x, y, z) = old(x, 2 - z, y); e.g. n = 0
        // at (0, 0, 0) takes cell 18 at (0, 2, 0).
        int[] key = { 18, 19, 20, 9, 10, 11, 0, 1, 2, 21, 22, 23, 12, 13, 14, 3, 4, 5, 24, 25, 26, 15, 16, 17, 6, 7, 8 };
        // All flags are read into keylist first, so no cell is overwritten before it has been read
        // as a source.
        for (n = 0; n < 27; n++)
        {
            keylist[n] = list_block[key[n]].activeInHierarchy;
        }
        for (n = 0; n < 27; n++)
        {
            list_block[n].SetActive(keylist[n]);
        }
    }

    /// <summary>
    /// Same permutation as RotateX, but the result goes only to list_dummy and the visible shape is
    /// left unchanged.
    /// </summary>
    public void DummyRotateX()
    {
        List<bool> keylist = new List<bool>();
        int n;
        for (n = 0; n < 27; n++) keylist.Add(false);

        int[] key = { 18, 19, 20, 9, 10, 11, 0, 1, 2, 21, 22, 23, 12, 13, 14, 3, 4, 5, 24, 25, 26, 15, 16, 17, 6, 7, 8 };
        for (n = 0; n < 27; n++)
        {
            keylist[n] = list_block[key[n]].activeInHierarchy;
        }
        for (n = 0; n < 27; n++)
        {
            list_dummy[n] = keylist[n];
        }
    }
    /// <summary>
    /// Quarter turn about the y axis, again by permuting active flags only.
    /// </summary>
    public void RotateY()
    {
        List<bool> keylist = new List<bool>();
        int n;
        for (n = 0; n < 27; n++) keylist.Add(false);

        // Gives new(x, y, z) = old(2 - z, y, x); e.g. n = 3 at (0, 0, 1) takes cell 1 at (1, 0,
        // 0).
        int[] key = {2, 5, 8, 1, 4, 7, 0, 3, 6,
                        11, 14, 17, 10, 13, 16,9, 12, 15,
                        20, 23, 26, 19, 22, 25,18, 21, 24};
        for (n = 0; n < 27; n++)
        {
            keylist[n] = list_block[key[n]].activeInHierarchy;
        }
        for (n = 0; n < 27; n++)
        {
            list_block[n].SetActive(keylist[n]);
        }
    }

    /// <summary>
    /// Same permutation as RotateY, written to list_dummy only.
    /// </summary>
    public void DummyRotateY()
    {
        List<bool> keylist = new List<bool>();
        int n;
        for (n = 0; n < 27; n++) keylist.Add(false);

        int[] key = {2, 5, 8, 1, 4, 7, 0, 3, 6,
                        11, 14, 17, 10, 13, 16,9, 12, 15,
                        20, 23, 26, 19, 22, 25,18, 21, 24};
        for (n = 0; n < 27; n++)
        {
            keylist[n] = list_block[key[n]].activeInHierarchy;
        }
        for (n = 0; n < 27; n++)
        {
            list_dummy[n] = keylist[n];
        }
    }

    /// <summary>
    /// Returns the field cells the active cubes would occupy at offset (mx, my, mz); with no active
    /// cube the list is empty.
    /// </summary>
    public List<Vector3> GetActiveBlockArray(int mx,int my,int mz)
    {        
        List<Vector3> keylist = new List<Vector3>();

        Vector3 pos;
        for (int i = 0; i < 3 * 3 * 3; ++i)
        {
            if (!list_block[i].activeInHierarchy) continue;
            pos.x = list_basePos[i].x + mx;
            pos.y = list_basePos[i].y + my;
            pos.z = list_basePos[i].z + mz;

            keylist.Add(pos);
        }
        return keylist;
    }
    /// <summary>
    /// Like GetActiveBlockArray, but reads list_dummy, so it reflects whichever Dummy rotation ran
    /// last.
    /// </summary>
    public List<Vector3> GetDummyBlockArray(int mx, int my, int mz)
    {
        List<Vector3> keylist = new List<Vector3>();

        Vector3 pos;
        for (int i = 0; i < 3 * 3 * 3; ++i)
        {
            if (!list_dummy[i]) continue;
            pos.x = list_basePos[i].x + mx;
            pos.y = list_basePos[i].y + my;
            pos.z = list_basePos[i].z + mz;

            keylist.Add(pos);
        }
        return keylist;
    }
}
