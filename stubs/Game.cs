/*
 * Stand-in for the driving game's own classes, not the game: the classes as src/OilGuages.cs names
 * them, with only the members it uses, and mainscript.LoadGame, which lays out the loaded game for
 * the host's part (example/, tests/).
 */
using System.Collections.Generic;
using UnityEngine;

public class itemdatabase : MonoBehaviour
{
    public static itemdatabase d;
    public GameObject gww2compass;
    public GameObject gerror;
    public GameObject ggold;
    /// <summary>
    /// What the spawn menu offers.
    /// </summary>
    public GameObject[] items;
}

public class mainscript : MonoBehaviour
{
    public static mainscript M;
    public int seed;

    /// <summary>
    /// The game settles a spawned item here; the stand-in has no physics or sound to settle.
    /// </summary>
    public void PostSpawn(GameObject spawned)
    {
    }

    /// <summary>
    /// Lays out the loaded game the way the mod finds it: the three singletons, and the item
    /// prefabs under an inactive holder, where they never start.
    /// </summary>
    public static void LoadGame(int seed)
    {
        var main = new GameObject("main");
        M = main.AddComponent<mainscript>();
        M.seed = seed;
        savedatascript.d = main.AddComponent<savedatascript>();
        itemdatabase.d = main.AddComponent<itemdatabase>();

        var prefabs = new GameObject("prefabs");
        prefabs.SetActive(false);
        itemdatabase.d.gww2compass = Compass(prefabs.transform);
        itemdatabase.d.gerror = Part("gerror", prefabs.transform);
        itemdatabase.d.gerror.AddComponent<MeshFilter>().mesh = new Mesh { name = "plane" };
        itemdatabase.d.ggold = Part("ggold", prefabs.transform);
        itemdatabase.d.ggold.AddComponent<MeshFilter>().mesh = new Mesh { name = "bar" };
        itemdatabase.d.items = new[] { itemdatabase.d.gww2compass, itemdatabase.d.gerror, itemdatabase.d.ggold };
    }

    // A compass: body, collider and save script on the root, two needles, a dial plate with its
    // numbers and a usable part.
    static GameObject Compass(Transform prefabs)
    {
        var compass = Part("gww2compass", prefabs);
        compass.AddComponent<tosaveitemscript>();
        var body = compass.AddComponent<MeshRenderer>();
        body.material = Standard("compass");
        compass.AddComponent<Collider>();
        compass.AddComponent<attachablescript>();
        var meter = compass.AddComponent<meterscript>();
        compass.AddComponent<compassscript>().meter = meter;
        meter.R = body;
        meter.OffM = body.material;
        meter.OnM = Standard("compass lit");

        meter.mutatok = new meterscript.meterstuff[2];
        for (var i = 0; i < meter.mutatok.Length; i++)
        {
            var needle = Part("needle " + i, compass.transform).AddComponent<mutatoscript>();
            needle.R = needle.gameObject.AddComponent<MeshRenderer>();
            needle.OffM = Standard("needle");
            needle.OnM = Standard("needle lit");
            needle.R.material = needle.OffM;
            meter.mutatok[i] = new meterscript.meterstuff { mutato = needle };
        }

        var plate = Part("plate", compass.transform).AddComponent<szamlapscript>();
        plate.forgo = Part("dial", plate.transform).AddComponent<forgoscript>();
        plate.forgo.szamok = new szamscript[4];
        for (var i = 0; i < plate.forgo.szamok.Length; i++)
        {
            plate.forgo.szamok[i] = Part("number " + i, plate.forgo.transform).AddComponent<szamscript>();
            plate.forgo.szamok[i].r = plate.forgo.szamok[i].gameObject.AddComponent<MeshRenderer>();
        }
        meter.szamlapok = new[] { plate };

        Part("use", compass.transform).AddComponent<usablescript>();
        return compass;
    }

    static GameObject Part(string name, Transform parent)
    {
        var part = new GameObject(name);
        part.transform.SetParent(parent, false);
        return part;
    }

    static Material Standard(string name) => new Material(Shader.Find("Standard")) { name = name };
}

public class savedatascript : MonoBehaviour
{
    public static savedatascript d;
    /// <summary>
    /// The items of the loaded world, by save id.
    /// </summary>
    public Dictionary<int, tosaveitemscript> toSaveStuff = new Dictionary<int, tosaveitemscript>();
    public savedata data = new savedata();

    /// <summary>
    /// Saved items not loaded as objects, by save id.
    /// </summary>
    public class savedata
    {
        public Dictionary<int, object> farStuff = new Dictionary<int, object>();
        public Dictionary<int, object> nearStuff = new Dictionary<int, object>();
    }
}

public class tosaveitemscript : MonoBehaviour
{
    public bool started;
    public int idInSave;

    /// <summary>
    /// Takes the lowest id that no saved item holds.
    /// </summary>
    public void FStart()
    {
        var save = savedatascript.d;
        var id = 0;
        while (save.toSaveStuff.ContainsKey(id)
            || save.data.farStuff.ContainsKey(id)
            || save.data.nearStuff.ContainsKey(id)) id++;
        FStart(id);
    }

    public void FStart(int id)
    {
        idInSave = id;
        started = true;
        savedatascript.d.toSaveStuff[id] = this;
    }
}

public class compassscript : MonoBehaviour
{
    public meterscript meter;
}

public class meterscript : MonoBehaviour
{
    public Renderer R;
    public Material OffM;
    public Material OnM;
    public meterstuff[] mutatok;
    public szamlapscript[] szamlapok;

    public class meterstuff
    {
        public mutatoscript mutato;
        public float value;
        public string tipus;
    }
}

/// <summary>
/// A needle.
/// </summary>
public class mutatoscript : MonoBehaviour
{
    public float minAngle;
    public float maxAngle;
    public float minValue;
    public float maxValue;
    public Material OffM;
    public Material OnM;
    public Renderer R;
    public bool inv;
    public float inputValueOffset;
    public bool lerpAngle;
}

/// <summary>
/// A dial plate; forgo is its turning part, holding the numbers.
/// </summary>
public class szamlapscript : MonoBehaviour
{
    public forgoscript forgo;
}

public class forgoscript : MonoBehaviour
{
    public szamscript[] szamok;
}

public class szamscript : MonoBehaviour
{
    public Renderer r;
}

public class attachablescript : MonoBehaviour
{
}

public class usablescript : MonoBehaviour
{
}

public class carscript : MonoBehaviour
{
    public enginescript Engine;
    public bool ignition;
    /// <summary>
    /// The lights' state; 0 is off.
    /// </summary>
    public int lampak;
    public float lowOilValue;
}

public class enginescript
{
    public tankscript T;
}

public class tankscript
{
    public fluidscript F;
}

public class fluidscript
{
    /// <summary>
    /// Capacity.
    /// </summary>
    public float maxC;
    public float amount;

    public float GetAmount() => amount;
}
