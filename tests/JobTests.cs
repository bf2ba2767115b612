/*
 * Exercises each job of the mod the way the loader and the game reach it: loading at database
 * load, spawning a gauge from the placeholder item, converting saved compasses whose ids are
 * accepted, and driving the needles and lights from a car's tank. Every test starts with
 * Host.Load, which lays out a fresh game and writes the face files. It then builds objects and
 * calls Frame.Step so that the mod's per-frame work runs before the asserts.
 */
using System;
using System.Linq;
using FuelGuages;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// One test a job, through the mod as the loader and the game join it.
/// </summary>
public class JobTests
{
    [Fact]
    public void LoadAtDatabaseLoad()
    {
        // Only the two .dds names, whatever the case of their extension, are expected to become
        // textures, and notes.txt is expected to be skipped.
        var mod = Host.Load("-155f195fyfw.dds", "-120f120fpfr.DDS", "notes.txt");

        // Ordinal sorting keeps the check independent of load order: "-120…" comes first because
        // '2' sorts before '5'.
        Assert.Equal(new[] { "-120f120fpfr.DDS", "-155f195fyfw.dds" },
            OilGuages.textures.Select(t => t.name).OrderBy(n => n, StringComparer.Ordinal));
        // The template is expected to be appended as the last of four database items.
        Assert.Equal(4, itemdatabase.d.items.Length);
        var template = itemdatabase.d.items.Last();
        Assert.Equal("Oil gauge", template.name);
        Assert.NotNull(template.GetComponent<OilGuages.OilSpawner>());
        // The template stays inactive under an "OilPlaceholder" object on the main script's
        // transform, so it never acts in the scene itself.
        Assert.False(template.activeInHierarchy);
        Assert.Equal("OilPlaceholder", template.transform.parent.gameObject.name);
        Assert.Same(mainscript.M.transform, template.transform.parent.parent);
        // The template's inner copy has its collider off while the prefab compass keeps its own
        // on, so building the template must not touch the prefab.
        Assert.False(template.GetComponentInChildren<Collider>(true).enabled);
        Assert.True(itemdatabase.d.gww2compass.GetComponent<Collider>().enabled);
        // A quaternion y of magnitude 1 is a half turn about the vertical axis, since sin(180°/2)
        // = 1.
        Assert.Equal(1f, Math.Abs(template.transform.Find("gww2compass(Clone)").rotation.y), 4);

        // A second dbLoad must not add a second gaugestuff to the prefab.
        mod.dbLoad();
        Assert.Single(itemdatabase.d.gww2compass.GetComponents<OilGuages.gaugestuff>());
    }

    [Fact]
    public void SpawnGivesAGaugeTheFirstFreeAcceptedId()
    {
        Host.Load("-155f195fyfw.dds");
        var accepted = Host.OilIds().Take(4).ToArray();
        Host.Saved(accepted[0]);
        // Ids held by a saved gauge, or present only as null entries in farStuff or nearStuff, all
        // count as taken, which leaves accepted[3] as the first free one.
        savedatascript.d.data.farStuff[accepted[1]] = null;
        savedatascript.d.data.nearStuff[accepted[2]] = null;

        var spawner = Object.Instantiate(itemdatabase.d.items.Last(), new Vector3(4, 0, 7), Quaternion.identity);
        Frame.Step();
        Frame.Step();

        Assert.Equal(new[] { accepted[0], accepted[3] }, savedatascript.d.toSaveStuff.Keys.OrderBy(id => id));
        var spawned = savedatascript.d.toSaveStuff[accepted[3]].gameObject;
        Assert.NotNull(spawned.GetComponent<OilGuages.gaugestuff>());
        // The gauge is expected at the spawner's x and z; y is not checked.
        Assert.Equal(4f, spawned.transform.position.x);
        Assert.Equal(7f, spawned.transform.position.z);
        // Unity's overloaded == is needed here, because a destroyed object compares equal to null
        // while the reference itself is not null.
        Assert.True(spawner == null);
    }

    [Fact]
    public void ConvertTurnsOnlyAcceptedCompassesIntoGauges()
    {
        // In this face name, 't' sets the glow, 'r' sets the needle colour and the sweep runs from
        // -120 to 120.
        Host.Load("-120f120ftfr.dds");
        var gauge = Host.Saved(Host.OilIds().First());
        var compass = Host.Saved(Host.CompassId());
        Frame.Step();

        var meter = gauge.GetComponent<OilGuages.gaugestuff>().meter;
        Assert.Equal("OilFace", meter.R.gameObject.name);
        Assert.Equal("-120f120ftfr.dds", meter.OffM.mainTexture.name);
        Assert.Same(meter.OffM, meter.R.material);
        Assert.Equal(3000, meter.OffM.renderQueue);
        Assert.Equal(ReflectionProbeUsage.Off, meter.R.reflectionProbeUsage);
        // The lit material reuses the face texture as its emission map, and 't' gives the (1, 0.2,
        // 0.2) glow.
        Assert.Same(meter.OffM.mainTexture, meter.OnM.GetTexture("_EmissionMap"));
        Assert.Equal(new Color(1f, 0.2f, 0.2f), meter.OnM.GetColor("_EmissionColor"));
        foreach (var stuff in meter.mutatok)
        {
            Assert.Equal(-120f, stuff.mutato.minAngle);
            Assert.Equal(120f, stuff.mutato.maxAngle);
            Assert.Equal(Color.red, stuff.mutato.OffM.color);
            Assert.Equal(new Color(0.45f, 0f, 0f), stuff.mutato.OnM.GetColor("_EmissionColor"));
            Assert.Same(stuff.mutato.OffM, stuff.mutato.R.material);
        }
        // After conversion, the compass's own renderer, its script, the low-fuel LED, the digits
        // and the "use" child are all expected to be off.
        Assert.False(gauge.GetComponent<MeshRenderer>().enabled);
        Assert.False(gauge.GetComponent<compassscript>().enabled);
        Assert.False(gauge.transform.Find("Low Fuel LED").gameObject.activeSelf);
        Assert.All(meter.szamlapok[0].forgo.szamok, number => Assert.False(number.r.enabled));
        Assert.False(gauge.transform.Find("use").gameObject.activeSelf);

        // The prefab and the other compass stay as they were.
        var prefabNeedle = itemdatabase.d.gww2compass.GetComponent<meterscript>().mutatok[0].mutato;
        // The prefab's needle keeps its angle and colour, so conversion must change only the
        // instance.
        Assert.Equal(0f, prefabNeedle.minAngle);
        Assert.NotEqual(Color.red, prefabNeedle.OffM.color);
        Assert.Null(compass.GetComponent<OilGuages.gaugestuff>());
        Assert.Null(compass.transform.Find("OilFace"));
        Assert.True(compass.GetComponent<MeshRenderer>().enabled);
        Assert.True(compass.GetComponent<compassscript>().enabled);
    }

    [Fact]
    public void DriveFollowsTheTankTheLightsAndTheIgnition()
    {
        Host.Load("-155f195fyfw.dds");
        var gauge = Host.Saved(Host.OilIds().First());
        Frame.Step();
        var car = new GameObject("car").AddComponent<carscript>();
        // The tank holds 45 of 60, the low threshold is 5 and the ignition is on; SetParent with
        // false keeps the gauge's local pose under the car.
        var tank = new fluidscript { maxC = 60f, amount = 45f };
        car.Engine = new enginescript { T = new tankscript { F = tank } };
        car.lowOilValue = 5f;
        car.ignition = true;
        gauge.transform.SetParent(car.transform, false);
        var oil = gauge.GetComponent<OilGuages.gaugestuff>();
        var meter = oil.meter;

        Frame.Step();
        Assert.All(meter.mutatok, stuff =>
        {
            // The needle value follows the tank's amount and its maxValue follows the tank's
            // capacity.
            Assert.Equal(45f, stuff.value);
            Assert.Equal(60f, stuff.mutato.maxValue);
            Assert.Same(stuff.mutato.OffM, stuff.mutato.R.material);
        });
        Assert.False(oil.lowLight.activeSelf);
        Assert.Same(meter.OffM, meter.R.material);

        // An amount equal to lowOilValue lights the warning, so the test expects the comparison to
        // include 5; at 5.1 the light goes out.
        tank.amount = 5f;
        Frame.Step();
        Assert.True(oil.lowLight.activeSelf);

        tank.amount = 5.1f;
        // With lampak at 1, the face and the needles switch to their lit materials.
        car.lampak = 1;
        Frame.Step();
        Assert.False(oil.lowLight.activeSelf);
        Assert.Same(meter.OnM, meter.R.material);
        Assert.All(meter.mutatok, stuff => Assert.Same(stuff.mutato.OnM, stuff.mutato.R.material));

        // Off with the ignition off, and outside a car, even with the tank below lowOilValue.
        tank.amount = 4f;
        car.ignition = false;
        Frame.Step();
        AssertOff(oil);
        car.ignition = true;
        // A gauge with no parent has no car, so it is expected to read as off.
        gauge.transform.SetParent(null);
        Frame.Step();
        AssertOff(oil);
    }

    /// <summary>
    /// The off state means the light is out, the face uses its unlit material and every needle
    /// value is 0.
    /// </summary>
    static void AssertOff(OilGuages.gaugestuff oil)
    {
        Assert.False(oil.lowLight.activeSelf);
        Assert.Same(oil.meter.OffM, oil.meter.R.material);
        Assert.All(oil.meter.mutatok, stuff => Assert.Equal(0f, stuff.value));
    }
}
