/*
 * At Start, restores each child renderer's lightmap index and scale-offset from a binary file;
 * pressing Space writes the current values to that file. Each renderer takes one 20-byte record,
 * an int and four floats, in GetComponentsInChildren order. Load therefore pairs records with the
 * right renderers only while the hierarchy keeps the same renderers in the same order.
 */
using UnityEngine;

using System.IO;

public class LightMapAssignation : MonoBehaviour {
    
    void Start () {
        Load(); 
    }

    // Update is called once per frame
    [ExecuteInEditMode]
    void Update () {
        if ( Input.GetKeyDown(KeyCode.Space) ){
            Save();
        }
    }

    void Save()
    {
        FileStream fs = new FileStream("Assets/Scenes/lightmap.txt", FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
        BinaryWriter bw = new BinaryWriter(fs);

        Renderer[] R = GetComponentsInChildren<Renderer>();
        foreach (Renderer r in R)
        {
            bw.Write(r.lightmapIndex);
            bw.Write(r.lightmapScaleOffset.x);
            bw.Write(r.lightmapScaleOffset.y);
            bw.Write(r.lightmapScaleOffset.z);
            bw.Write(r.lightmapScaleOffset.w);
        }

        fs.Close();
        Debug.Log ( "==== FILE SAVE =====" );
    }


    void Load()
    {
        // FileMode.Open needs the file that Save writes to exist already.
        FileStream fs = new FileStream("Assets/Scenes/lightmap.txt", FileMode.Open, FileAccess.Read, FileShare.Read);
        BinaryReader br = new BinaryReader(fs);

        br.BaseStream.Seek(0, SeekOrigin.Begin);
        Renderer[] R = GetComponentsInChildren<Renderer>();
        foreach (Renderer r in R)
        {
            r.lightmapIndex = br.ReadInt32();
            Vector4 v4 = new Vector4();
            v4.x = br.ReadSingle();
            v4.y = br.ReadSingle();
            v4.z = br.ReadSingle();
            v4.w = br.ReadSingle();
            r.lightmapScaleOffset = v4;
        }

        br.Close();
        fs.Close();
    }



}
