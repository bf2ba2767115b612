using System.Collections.Generic;
using System.IO;
using System.Linq;
using FuelGuages;
using TLDLoader;
using UnityEngine;
using Xunit;

// The engine's and the game's state is static, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game and its loader around the mod, as example/ does.
/// </summary>
static class Host
{
    /// <summary>
    /// Lays out the game, gives the mod an assets folder holding these files and loads the mod
    /// at database load.
    /// </summary>
    public static OilGuages Load(params string[] files)
    {
        mainscript.LoadGame(7);
        var mod = new OilGuages();
        ModLoader.assetsRoot = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        var folder = Directory.CreateDirectory(ModLoader.GetModAssetsFolder(mod)).FullName;
        foreach (var file in files) File.WriteAllBytes(Path.Combine(folder, file), new byte[4]);
        if (mod.LoadInDB) mod.dbLoad();
        return mod;
    }

    /// <summary>
    /// A compass loaded from the save, as the game loads one.
    /// </summary>
    public static GameObject Saved(int id)
    {
        var compass = Object.Instantiate(itemdatabase.d.gww2compass, new Vector3(0, 0, 0), Quaternion.identity);
        compass.GetComponent<tosaveitemscript>().FStart(id);
        return compass;
    }

    public static IEnumerable<int> OilIds() => Enumerable.Range(0, 1000).Where(OilGuages.gaugestuff.IsOil);

    public static int CompassId() => Enumerable.Range(0, 1000).First(id => !OilGuages.gaugestuff.IsOil(id));
}
