/*
 * The host's part, as the game and its mod loader play it: lays out the game, loads the mod at
 * database load, then spawns, loads and drives compasses, printing what each of the mod's jobs did.
 * An optional first argument is the assets root, the folder that holds the mod's assets folder.
 */
using System;
using System.Linq;
using FuelGuages;
using TLDLoader;
using UnityEngine;

mainscript.LoadGame(20261218);
if (args.Length > 0) ModLoader.assetsRoot = args[0];
var mod = new OilGuages();
if (mod.LoadInDB) mod.dbLoad();
Console.WriteLine("Load: " + OilGuages.textures.Length + " face textures ("
    + string.Join(", ", OilGuages.textures.Select(t => t.name)) + "), "
    + itemdatabase.d.items.Length + " items, the last '" + itemdatabase.d.items.Last().name + "'");

// The spawn menu copies the item where the player looks. The spawner works in the first frame
// step, the compass it spawns converts in the next.
var spawner = UnityEngine.Object.Instantiate(itemdatabase.d.items.Last(), new Vector3(2, 1, 3), Quaternion.identity);
Frame.Step();
var spawned = savedatascript.d.toSaveStuff.Values.Single();
Frame.Step();
Console.WriteLine("Spawn: a compass got id " + spawned.idInSave + ", "
    + (IsGauge(spawned.gameObject) ? "it is an oil gauge" : "it is a plain compass")
    + "; the spawner is " + (spawner == null ? "gone" : "still there"));

// Saved compasses load as copies of the prefab, started with their saved ids.
var gauge = Load(Enumerable.Range(100, 100).First(OilGuages.gaugestuff.IsOil));
var compass = Load(Enumerable.Range(100, 100).First(id => !OilGuages.gaugestuff.IsOil(id)));
Frame.Step();
foreach (var saved in new[] { gauge, compass })
{
    var id = saved.GetComponent<tosaveitemscript>().idInSave;
    if (!IsGauge(saved))
    {
        Console.WriteLine("Convert: id " + id + " stays a plain compass");
        continue;
    }
    var meter = saved.GetComponent<OilGuages.gaugestuff>().meter;
    var needle = meter.mutatok[0].mutato;
    Console.WriteLine("Convert: id " + id + " is an oil gauge, face '" + meter.OffM.mainTexture.name
        + "', sweep " + needle.minAngle + " to " + needle.maxAngle + ", needle colour " + Rgb(needle.OffM.color)
        + ", glow " + Rgb(meter.OnM.GetColor("_EmissionColor")));
}

// The gauge is fitted into a car.
var car = new GameObject("car").AddComponent<carscript>();
var tank = new fluidscript { maxC = 60f };
car.Engine = new enginescript { T = new tankscript { F = tank } };
car.lowOilValue = 5f;
gauge.transform.SetParent(car.transform, false);
Drive("ignition off", false, 45f, 0);
Drive("ignition on, 45 in the tank", true, 45f, 0);
Drive("ignition on, 5 in the tank", true, 5f, 0);
Drive("refilled to 30, lights on", true, 30f, 1);
Drive("ignition off again", false, 30f, 1);

void Drive(string step, bool ignition, float amount, int lamps)
{
    car.ignition = ignition;
    tank.amount = amount;
    car.lampak = lamps;
    Frame.Step();
    var gaugestuff = gauge.GetComponent<OilGuages.gaugestuff>();
    var stuff = gaugestuff.meter.mutatok[0];
    Console.WriteLine("Drive, " + step + ": needle " + stuff.value + " of " + stuff.mutato.maxValue
        + ", lamp " + (gaugestuff.lowLight.activeSelf ? "shown" : "hidden")
        + ", face " + (gaugestuff.meter.R.material == gaugestuff.meter.OnM ? "lit" : "unlit"));
}

static GameObject Load(int id)
{
    var saved = UnityEngine.Object.Instantiate(itemdatabase.d.gww2compass, new Vector3(0, 0, 0), Quaternion.identity);
    saved.GetComponent<tosaveitemscript>().FStart(id);
    return saved;
}

static bool IsGauge(GameObject compass) => compass.GetComponent<OilGuages.gaugestuff>() != null;

static string Rgb(Color color) => "(" + color.r + ", " + color.g + ", " + color.b + ")";
