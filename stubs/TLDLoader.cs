/*
 * Stand-in for the game's mod loader, not the loader itself: the base class that a mod derives
 * from, and the two services that src/OilGuages.cs calls. The host creates the mod and calls its
 * hooks itself.
 */
using System;
using System.IO;
using UnityEngine;

namespace TLDLoader
{
    public abstract class Mod
    {
        public abstract string ID { get; }
        public abstract string Name { get; }
        public abstract string Author { get; }
        public abstract string Version { get; }
        public virtual bool UseAssetsFolder => false;
        public virtual bool LoadInMenu => false;
        public virtual bool LoadInDB => false;

        /// <summary>
        /// Called by the host once the game's item database has loaded, when LoadInDB is true.
        /// </summary>
        public virtual void dbLoad()
        {
        }
    }

    public static class ModLoader
    {
        /// <summary>
        /// Holds one assets folder for each mod, named after its ID. By default the folder that the
        /// mod's build copies next to the program; the host may point it elsewhere.
        /// </summary>
        public static string assetsRoot = Path.Combine(AppContext.BaseDirectory, "Assets");

        public static string GetModAssetsFolder(Mod mod) => Path.Combine(assetsRoot, mod.ID);
    }

    public static class LoadAssets
    {
        /// <summary>
        /// Reads a file of the mod's assets folder; a missing file fails as the read does. Nothing
        /// is drawn here, so the texture keeps only its name, the file's name.
        /// The flag is for colour space, which has no part without rendering.
        /// </summary>
        public static Texture LoadTexture(Mod mod, string fileName, bool linear)
        {
            File.ReadAllBytes(Path.Combine(ModLoader.GetModAssetsFolder(mod), fileName));
            return new Texture { name = fileName };
        }
    }
}
