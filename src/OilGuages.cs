/*
 * Turns some compass items into gauges. At database load, dbLoad attaches gaugestuff to the
 * compass prefab, loads the face textures and registers an inactive template item; each copy of
 * that template spawns a compass under an id that IsOil accepts. Whether a compass is converted
 * depends only on its save id, so gaugestuff.Start reruns IsOil on every compass, rebuilds
 * matching ones with a textured face, tinted needles and a warning lamp, and otherwise removes
 * itself. Each frame, Update finds the car in the gauge's parents and drives the needles, the lit
 * face and the lamp from it. The texture pool must be filled before any gaugestuff.Start runs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TLDLoader;
using UnityEngine;
using UnityEngine.Rendering;

namespace FuelGuages
{
    /// <summary>
    /// Mod entry point; all its setup happens in dbLoad: the prefab hook, the texture pool and the
    /// spawnable template.
    /// </summary>
    public class OilGuages : Mod
    {
        /// <summary>
        /// Face textures, one per .dds file in the assets folder, filled in dbLoad; gaugestuff
        /// picks one per gauge with a seeded random index.
        /// </summary>
        public static Texture[] textures;

        public override string ID => "Oil Guages";
        public override string Name => "Oil Guages";
        public override string Author => "Mod Author";
        public override string Version => "1.4";
        /// <summary>
        /// The assets folder is where dbLoad looks for the .dds face textures.
        /// </summary>
        public override bool UseAssetsFolder => true;
        public override bool LoadInMenu => false;
        public override bool LoadInDB => true;
        /// <summary>
        /// Order matters here: the hook goes on the prefab before any compass is spawned from it,
        /// and the textures are loaded before a hooked compass can start.
        /// </summary>
        public override void dbLoad()
        {
            // Adding gaugestuff to the shared compass prefab puts it on every compass instantiated
            // afterwards; the null check keeps a repeated call from adding it again.
            if (
                    itemdatabase.d.gww2compass.
                        GetComponent<gaugestuff>() == null
                ) itemdatabase.d.gww2compass.
                        AddComponent<gaugestuff>();

            List<Texture> texes = new List<Texture>();
            // Only files whose lowercased name ends in dds are loaded. The random index later
            // picks from this list's order, so adding or removing a file can change the face an
            // existing gauge gets.
            foreach (string file in Directory.GetFiles(
                   ModLoader.GetModAssetsFolder(this)))
                if (file.ToLower().EndsWith("dds")) texes.Add(LoadAssets.LoadTexture(
                        this,
                        Path.GetFileName(file),
                        false
                    ));
            OilGuages.textures = texes.ToArray();

            // The template sits under an inactive parent so that its own OilSpawner never starts;
            // only copies made from it do.
            GameObject placeholder = new GameObject("OilPlaceholder");
            placeholder.transform.SetParent(mainscript.M.transform);
            placeholder.SetActive(false);

            GameObject OilGuage = new GameObject("Oil gauge");
            OilGuage.transform.SetParent(placeholder.transform, false);
            // The compass copy is turned 180 degrees around Y and gives the template its shape.
            // The working gauge is a separate compass that OilSpawner spawns.
            GameObject.Instantiate(
                    itemdatabase.d.gww2compass, OilGuage.transform, false
                )
                .transform
                .Rotate(0, 180, 0);

            OilGuage.AddComponent<OilSpawner>();
            // Appending the template to the item list makes it spawnable alongside the stock
            // items.
            itemdatabase.d.items = itemdatabase
                                    .d.items
                                    .Append(OilGuage)
                                    .ToArray();
            // Turns off the first collider found under the template, which is inactive.
            OilGuage.GetComponentInChildren<Collider>(true).enabled = false;
        }

        /// <summary>
        /// Runs once in each copy of the template: it reserves a fresh id that IsOil accepts,
        /// spawns a compass under that id so gaugestuff will convert it, then removes itself.
        /// </summary>
        internal sealed class OilSpawner : MonoBehaviour
        {
            public void Start()
            {
                try
                {
                    // Counts up from 0 to the first id that IsOil accepts and that is in none of
                    // toSaveStuff, farStuff or nearStuff. For example, if the first accepted id is
                    // already in toSaveStuff, the search moves on to the next accepted id.
                    var id = 0;
                    while
                    (
                        !(
                            gaugestuff.IsOil(id) // makes it an oil gauge
                            && !savedatascript.d
                                .toSaveStuff // the save doesn't contain it
                                .ContainsKey(id)
                            && !savedatascript.d
                                .data
                                .farStuff // or in the loaded save alternatives
                                .ContainsKey(id)
                        )
                        || savedatascript.d.data.nearStuff.ContainsKey(id)
                    ) id++;
                    // A fresh instance of the compass prefab, not of the template, so it already
                    // carries gaugestuff.
                    var spawnable = GameObject.Instantiate(
                        itemdatabase.d.gww2compass,
                        this.transform.position,
                        this.transform.rotation
                    );
                    var tosave = spawnable.GetComponent<tosaveitemscript>();
                    // The reserved id is passed to FStart, which ties this compass to an id that
                    // IsOil accepts.
                    tosave.FStart(id);
                    mainscript.M.PostSpawn(spawnable);
                } catch { }
                
                // Runs whether or not the spawn succeeded, because the catch swallows every error;
                // the spawner is destroyed and hidden at once.
                GameObject.Destroy(base.gameObject, 0f);
                base.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Added to every compass by dbLoad. On start it either turns the compass into a gauge or
        /// removes itself.
        /// </summary>
        [DisallowMultipleComponent]
        public class gaugestuff : MonoBehaviour
        {
            /// <summary>
            /// Taken from the compass's compassscript in Start. It stays null on compasses that are
            /// not converted, and Update then does nothing.
            /// </summary>
            public meterscript meter;
            /// <summary>
            /// Only checked for null: a converted compass without an attachablescript still loses
            /// this component at the end of Start.
            /// </summary>
            public attachablescript attach;
            public void Start()
            {
                tosaveitemscript tosave;
                // Without a tosaveitemscript there is no id to test, so execution goes straight to
                // self-removal.
                if (TryGetComponent<tosaveitemscript>(out tosave))
                {
                    // FStart is called first if the save script has not started, so the id read
                    // next comes from a started script.
                    if (!tosave.started) tosave.FStart();
                    // Seeding with the id and the seed gives the same face to the same compass on
                    // every load. The int product wraps on overflow instead of throwing, because
                    // arithmetic is unchecked by default.
                    var r = new System.Random(tosave.idInSave * 987 * mainscript.M.seed);
                    if (IsOil(tosave.idInSave))
                    {
                        // Clears other add-ons' gauge scripts first, so only this component drives
                        // the compass.
                        RemoveAllModClasses();
                        // Hides the first mesh renderer found; the face plane built below is drawn
                        // instead.
                        base.gameObject
                            .GetComponentInChildren<MeshRenderer>()
                            .enabled = false; //full disable
                        // The compass's meter is reused, and compassscript is disabled, which
                        // leaves the meter to this component.
                        var cm = base.gameObject.GetComponent<compassscript>();
                        meter = cm.meter;
                        cm.enabled = false;
                        try
                        {
                            var face = new GameObject("OilFace");
                            face.transform.SetParent(
                                base.gameObject.transform,
                                false
                            );
                            // Negative X mirrors the plane horizontally and the tiny Z flattens
                            // it. The -0.008 offset moves it slightly along -Z from the compass
                            // origin.
                            face.transform.localScale = new Vector3(
                                -0.075f, 0.075f, 0.000001f
                            );
                            face.transform.localPosition = new Vector3(
                                0, 0, -0.008f
                            );
                            // The mesh comes from the first MeshFilter under gerror, a vertical
                            // plane.
                            face.AddComponent<MeshFilter>().mesh = //vertical plane
                                    itemdatabase.d.gerror
                                        .GetComponentInChildren<
                                            MeshFilter
                                        >()
                                        .mesh;
                            // meter.R now refers to the face renderer, so every OffM or OnM swap
                            // in Update lands on the face.
                            meter.R = face.AddComponent<MeshRenderer>();

                            meter.OffM = new Material(
                                Shader.Find("Standard")
                            );
                            // Picks a random index into the texture pool; Next(0, Length) never
                            // returns Length. With an empty pool it returns 0, the lookup throws
                            // and the catch below logs it.
                            meter.OffM.mainTexture =
                                OilGuages.
                                    textures[r.Next(
                                        0,
                                        OilGuages.textures.Length
                                    )];
                            //transparent
                            meter.OffM.SetFloat("_Mode", 2);
                            // Premultiplied-alpha blending, no depth writes and render queue 3000,
                            // Unity's transparent queue, let the transparent parts of the face
                            // show what lies behind it. Setting _Mode alone does not change
                            // rendering at runtime, so the blend values and keywords are set
                            // directly.
                            meter.OffM.SetInt(
                                "_SrcBlend",
                                (int)BlendMode.One
                            );
                            meter.OffM.SetInt(
                                "_DstBlend",
                                (int)BlendMode.OneMinusSrcAlpha
                            );
                            meter.OffM.SetInt("_ZWrite", 0);
                            meter.OffM.EnableKeyword("_ALPHATEST_ON");
                            meter.OffM.EnableKeyword("_ALPHABLEND_ON");
                            meter.OffM.EnableKeyword(
                                "_ALPHAPREMULTIPLY_ON"
                            );
                            meter.OffM.SetFloat("_SpecularHighlights", 0f);
                            meter.OffM.EnableKeyword("_SPECULARHIGHLIGHTS_OFF"); // cuz it wont be visible
                            meter.OffM.renderQueue = 3000;

                            // The lit material copies every setting of OffM and uses the face
                            // texture as its emission map, so the glow follows the face artwork.
                            // Its emission colour comes from the file name below.
                            meter.OnM = new Material(meter.OffM);
                            meter.OnM.EnableKeyword("_EMISSION");
                            meter.OnM.SetTexture(
                                "_EmissionMap",
                                meter.OnM.mainTexture
                            );
                            meter.OnM.name = "ON_Material";
                            meter.R.material = meter.OffM;
                            meter.R.reflectionProbeUsage =
                                ReflectionProbeUsage.Off;//not relected
                        }
                        catch (Exception e)
                        {
                            Debug.Log("OilGauges: " + e.ToString());
                        }

                        attach = base.GetComponent<attachablescript>();

                        // Defaults used when the texture name gives no values: a 350-degree sweep
                        // from -155 to 195, needle values starting at 0, and a white needle.
                        var face_minAngle = -155f;
                        var face_maxAngle = 195f;
                        var face_minValue = 0f;
                        var face_color = Color.white;

                        try
                        {
                            // The texture name is split on 'f' into a settings string: minimum
                            // angle, maximum angle, glow letters, then needle colour letters. For
                            // example, -155f195fyfw gives -155 and 195, a yellow glow and a white
                            // needle. A name with no 'f' can only set the first angle.
                            var fname = Path.GetFileNameWithoutExtension(
                                    meter.R
                                        .material.mainTexture
                                        .name);
                            var settings = fname.Split(
                                    new char[] { 'f' },
                                    StringSplitOptions.RemoveEmptyEntries);
                            // An empty split falls into the catch and keeps every default.
                            if (settings.Length == 0) throw new Exception();
                            if (settings[0] != null)
                            {
                                // Everything except digits and minus signs is dropped before
                                // parsing, so x-120 parses as -120 and 12.5 as 125. Text that
                                // still fails TryParse keeps the default.
                                settings[0] = System.Text.RegularExpressions.Regex.Replace(
                                    settings[0],
                                    "[^0-9-]+",
                                    ""); //removed non number chars
                                if (float.TryParse(settings[0], out float f))
                                    face_minAngle = f;
                            }
                            if (settings.Length > 1)
                            {
                                if (settings[1] != null)
                                {
                                    settings[1] = System.Text.RegularExpressions.Regex.Replace(
                                    settings[1],
                                    "[^0-9-]+",
                                    "");
                                    if (float.TryParse(settings[1], out float g))
                                        face_maxAngle = g;
                                }
                            }
                            if (settings.Length > 2)
                            {
                                if (settings[2] != null)
                                {
                                    // Each letter found overwrites the emission colour, tested in
                                    // the order i, o, p, u, y, t, l, k, so with several letters
                                    // the last one in that order wins: ty gives red, not yellow.
                                    // Several colours have channels above 1.
                                    string glow = settings[2].ToLower();
                                    if (glow.Contains("i"))
                                        meter.OnM.SetColor(
                                            "_EmissionColor",
                                            new Color(0.5f, 0.5f, 0.5f)
                                        ); //grey
                                    if (glow.Contains("o"))
                                        meter.OnM.SetColor(
                                            "_EmissionColor",
                                            new Color(0.6f, 0.4f, 0.21f)
                                        ); //brown
                                    if (glow.Contains("p"))
                                        meter.OnM.SetColor(
                                            "_EmissionColor",
                                            new Color(0.4f, 0.7f, 1f)
                                        ); //blue
                                    if (glow.Contains("u"))
                                        meter.OnM.SetColor(
                                            "_EmissionColor",
                                            new Color(0.4f, 1.2f, 0.4f)
                                        ); //green
                                    if (glow.Contains("y"))
                                        meter.OnM.SetColor(
                                            "_EmissionColor",
                                            new Color(1.3f, 0.8f, 0.01f)
                                        ); //yellow
                                    if (glow.Contains("t"))
                                        meter.OnM.SetColor(
                                            "_EmissionColor",
                                            new Color(1f, 0.2f, 0.2f)
                                        ); //red
                                    if (glow.Contains("l"))
                                        meter.OnM.SetColor(
                                            "_EmissionColor",
                                            new Color(1.32f, 1.15f, 1.63f)
                                        ); //light blue
                                    if (glow.Contains("k"))
                                        meter.OnM.SetColor(
                                            "_EmissionColor",
                                            new Color(0.8f, 0.02f, 0.8f)
                                        ); //purple
                                }
                            }

                            if (settings.Length > 3)
                            {
                                if (settings[3] != null)
                                {
                                    string color = settings[3].ToLower();
                                    // Letters are tested w, then b, then r, so wb gives white and
                                    // any other text gives grey. A missing fourth part keeps
                                    // white.
                                    face_color =
                                        color.Contains("w") ? Color.white : color.Contains("b") ? Color.black
                                        : color.Contains("r") ? Color.red : Color.grey; 
                                }
                            }
                        }
                        catch { }

                        // Every needle gets the parsed sweep and a range starting at 0; maxValue
                        // stays 0 until Update copies maxC in. OffM and OnM are cloned before
                        // tinting, so the colour change does not reach other objects that share
                        // the original materials.
                        foreach (var stuff in meter.mutatok)
                        {
                            stuff.mutato.minAngle = face_minAngle;
                            stuff.mutato.maxAngle = face_maxAngle;
                            stuff.mutato.minValue = face_minValue;
                            stuff.mutato.maxValue = 0f;
                            stuff.mutato.OffM =
                                new Material(stuff.mutato.OffM);
                            stuff.mutato.OffM.color = face_color;
                            stuff.mutato.OnM =
                                new Material(stuff.mutato.OnM);
                            stuff.mutato.OnM.color = face_color;
                            // The lit needle glows at 45 percent of its colour: white gives (0.45,
                            // 0.45, 0.45) and red gives (0.45, 0, 0).
                            stuff.mutato.OnM.SetColor(
                                "_EmissionColor",
                                new Color(
                                    face_color.r * 0.45f,
                                    face_color.g * 0.45f,
                                    face_color.b * 0.45f
                                )
                            );
                            // Needles start unlit; Update switches them to OnM when lampak is
                            // non-zero and the ignition is on.
                            stuff.mutato.R.material =
                                stuff.mutato.OffM;
                            stuff.mutato.inv = false;
                            stuff.mutato.inputValueOffset = 0f;
                            stuff.tipus = "oilgauge";
                            stuff.mutato.lerpAngle = false;
                        }

                        // Warning lamp: a small flat plate at -0.0102, a little further along -Z
                        // than the face at -0.008. It starts hidden, and only Update shows it.
                        lowLight = new GameObject("Low Fuel LED");
                        lowLight.transform.SetParent(
                            base.transform,
                            false
                        );
                        lowLight.transform.localScale = new Vector3(
                            0.03f,
                            0.01f,
                            0.001f
                        );
                        lowLight.transform.localPosition = new Vector3(
                            0,
                            0,
                            -0.0102f
                        );
                        lowLight
                            .AddComponent<MeshFilter>()
                            .mesh = //vertical plane
                                itemdatabase.d.ggold
                                    .GetComponentInChildren<
                                        MeshFilter
                                    >()
                                    .mesh;
                        var lowLight_material =
                            new Material(Shader.Find("Standard"));
                        lowLight_material.SetFloat("_EMISSION", 1);
                        lowLight_material.SetTexture(
                            "_EmissionMap",
                            lowLight_material.mainTexture
                        );
                        lowLight_material.color = Color.white;
                        lowLight_material.EnableKeyword("_EMISSION");
                        // White scaled by (6, 1, 1) gives an emission of (6, 1, 1), a red-heavy
                        // glow well above 1.
                        lowLight_material.SetColor(
                            "_EmissionColor",
                            new Color(
                                lowLight_material.color.r * 6, //bright
                                lowLight_material.color.g * 1,
                                lowLight_material.color.b * 1
                            )
                        );
                        lowLight
                            .AddComponent<MeshRenderer>()
                            .material =
                                lowLight_material;
                        lowLight.SetActive(false);

                        //dont draw speedometer numbers
                        foreach (var plate in
                            meter.szamlapok.Where(p => p.forgo != null))
                        {
                            // For each number on a plate that has forgo, the scale is reset to 1
                            // and the renderer is hidden. The object holding the first
                            // usablescript under the compass is also switched off.
                            foreach (var number in plate.forgo.szamok)
                            {
                                number.r
                                    .transform
                                    .localScale = new Vector3(1, 1, 1);
                                number.r.enabled = false; // hide the numbers
                                base.gameObject
                                    .GetComponentInChildren<usablescript>()
                                        ?.gameObject.
                                        SetActive(false);
                            }
                        }

                        // Converted gauges with an attachablescript keep this component and return
                        // here; every other path falls through to removal.
                        if (attach != null) return;
                    }
                }
                // Disabling first stops Update from running before the deferred Destroy takes
                // effect.
                base.enabled = false;
                GameObject.Destroy(base.gameObject.GetComponent(this.GetType()));
            }
            /// <summary>
            /// Latch for the warning lamp, so the lamp is switched only when the level crosses
            /// lowOilValue.
            /// </summary>
            public bool lowF;
            /// <summary>
            /// True while OnM is on the face, so the face material is reassigned only when the
            /// state changes.
            /// </summary>
            public bool lightSwitch;
            /// <summary>
            /// Last maxC read from the car, refreshed every frame while the ignition is on.
            /// </summary>
            public float tankcap;
            public carscript scriptcar;
            public GameObject lowLight;
            /// <summary>
            /// Each frame: find the car in the parents, then drive the needles, the face glow and
            /// the lamp from the tank amount and the car's lamp and ignition state. A gauge that is
            /// not in a car reads as off.
            /// </summary>
            public void Update()
            {
                if (meter == null) return;
                // Looked up every frame, so moving the gauge into or out of a car takes effect on
                // the next frame. This local hides the scriptcar field.
                carscript scriptcar = base
                    .GetComponentInParent<carscript>();
                if (
                        scriptcar == null
                        || scriptcar.Engine == null
                        || !scriptcar.ignition
                    )
                {
                    // Off state: lamp hidden, face and needles unlit, both latches cleared and
                    // needle values set to 0.
                    lowLight.SetActive(false);
                    lowF = false;
                    meter.R.material = meter.OffM;
                    lightSwitch = false;
                    foreach (meterscript.meterstuff stuff in meter.mutatok)
                    {
                        stuff.value = 0f;   
                        stuff.mutato.R.material = stuff.mutato.OffM;
                    }
                }
                else
                {
                    // Capacity and amount are read fresh each frame and pushed into every needle,
                    // so a maxC of 60 with 15 left gives each needle the value 15 against a
                    // maxValue of 60.
                    tankcap = scriptcar.Engine.T.F.maxC;
                    var oilLevel = scriptcar.Engine.T.F.GetAmount();
                        foreach (
                            meterscript.meterstuff stuff in meter.mutatok
                        )
                        {
                            stuff.mutato.maxValue = tankcap;
                            stuff.value = oilLevel;
                            stuff.mutato.R.material =
                                (
                                    scriptcar.lampak != 0
                                    && scriptcar.ignition
                                )
                                ? stuff.mutato.OnM
                                : stuff.mutato.OffM;
                        }


                        // The lamp turns on when the amount is at or below lowOilValue. With a
                        // lowOilValue of 5, an amount of 5 or 4 lights it and 5.1 does not.
                        if (
                            scriptcar.Engine.T.F.GetAmount()
                                <= scriptcar.lowOilValue
                            && scriptcar.ignition
                            && !lowF
                        )
                        {
                            lowF = true;
                            lowLight.SetActive(true);
                        }

                        // The lamp turns off once the amount rises above lowOilValue. && binds
                        // tighter than ||, so the ignition test stands on its own.
                        if
                        (
                            lowF
                            && scriptcar.Engine.T.F.GetAmount()
                                > scriptcar.lowOilValue
                            || !scriptcar.ignition
                        )
                        {
                            lowF = false;
                            lowLight.SetActive(false);
                        }

                        // The face glow follows lampak: the face goes back to OffM when lampak
                        // returns to 0 and switches to OnM when it becomes non-zero, each only on
                        // the change.
                        if
                        (
                            !scriptcar.ignition
                            || scriptcar.lampak == 0
                        )
                        {
                            if (lightSwitch)
                            {
                                lightSwitch = false;
                                meter.R.material = meter.OffM;
                            }
                        }

                        if
                        (
                            !lightSwitch
                            && scriptcar.ignition
                            && scriptcar.lampak != 0
                        )
                        {
                            lightSwitch = true;
                            meter.R.material = meter.OnM;
                        }
                }
            }

            /// <summary>
            /// Disables and destroys every other MonoBehaviour on this object whose lowercased type
            /// name contains one of the listed words. The c != this check matters because
            /// gaugestuff itself contains "gauge".
            /// </summary>
            public void RemoveAllModClasses()
            {
                try
                {
                    foreach (var c in gameObject.GetComponents<MonoBehaviour>())
                    {
                        if (c != this)
                        {
                            string name = c.GetType().Name.ToLower();
                            if (name.Contains("runden")
                                || name.Contains("tacho")
                                || name.Contains("ghaleas")
                                || name.Contains("temp")
                                || name.Contains("guage")
                                || name.Contains("fuel")
                                || name.Contains("gauge")
                                || name.Contains("distance")
                                )
                            {
                                c.enabled = false;
                                GameObject.Destroy(c);
                                transform.Find("OilFace")?.gameObject.SetActive(false);
                            }
                        }     
                    }
                }
                catch
                {
                    // Any failure while removing makes this component remove itself from the
                    // compass instead.
                    base.enabled = false;
                    GameObject.Destroy(base.gameObject.GetComponent(this.GetType()));
                }
            }

            /// <summary>
            /// Decides between gauge and compass from the id alone. A Random seeded with the id is
            /// repeatable, so the same id always gives the same answer, and about one id in seven
            /// passes.
            /// </summary>
            public static bool IsOil(int id)
            {
                var r = new System.Random(id);
                return r.Next(7) == 3;
            }
        }
    }
}
