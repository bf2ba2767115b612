/*
 * Checks the rules the jobs rely on: how a face file name sets the sweep angles, the glow and the
 * needle colour, which components conversion removes, what happens when the compass has no
 * attachablescript, when the texture pool is empty and when a spawn fails. Each case loads through
 * Host, saves a compass or instantiates the spawner, and steps a frame before asserting.
 */
using System;
using System.IO;
using System.Linq;
using FuelGuages;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The rules that the jobs rest on.
/// </summary>
public class RuleTests
{
    // Glow letters are tested i, o, p, u, y, t, l, k, so t wins over y; needle letters w, b, r,
    // anything else is grey; characters other than digits and minus signs are dropped; a name
    // without 'f' sets the first angle alone.
    [Theory]
    [InlineData("-155f195ftyfwb.dds", -155f, 195f, new[] { 1f, 0.2f, 0.2f }, new[] { 1f, 1f, 1f })]
    [InlineData("x-90f9.0fkfq.dds", -90f, 90f, new[] { 0.8f, 0.02f, 0.8f }, new[] { 0.5f, 0.5f, 0.5f })]
    [InlineData("-100.dds", -100f, 195f, new[] { 0f, 0f, 0f }, new[] { 1f, 1f, 1f })]
    public void FaceNameSetsSweepGlowAndNeedleColour(string face, float min, float max, float[] glow, float[] needle)
    {
        Host.Load(face);
        var gauge = Host.Saved(Host.OilIds().First());
        Frame.Step();

        var meter = gauge.GetComponent<OilGuages.gaugestuff>().meter;
        var emission = meter.OnM.GetColor("_EmissionColor");
        Assert.Equal(glow, new[] { emission.r, emission.g, emission.b });
        Assert.All(meter.mutatok, stuff =>
        {
            // In the second case the 'x' and the '.' are dropped, so "9.0" becomes 90, 'k' gives
            // (0.8, 0.02, 0.8) and 'q' falls to grey; in the third, "-100" sets only the minimum,
            // so 195 stays, and with no glow letter the emission is black.
            Assert.Equal(min, stuff.mutato.minAngle);
            Assert.Equal(max, stuff.mutato.maxAngle);
            var colour = stuff.mutato.OffM.color;
            Assert.Equal(needle, new[] { colour.r, colour.g, colour.b });
        });
    }

    /// <summary>
    /// Both classes are empty, so only their type matters: conversion is expected to remove
    /// RundenTacho and keep HornButton.
    /// </summary>
    public class RundenTacho : MonoBehaviour
    {
    }

    public class HornButton : MonoBehaviour
    {
    }

    [Fact]
    public void ConvertRemovesOtherGaugeClassesOnly()
    {
        Host.Load("-155f195fyfw.dds");
        var gauge = Host.Saved(Host.OilIds().First());
        gauge.AddComponent<RundenTacho>();
        gauge.AddComponent<HornButton>();
        Frame.Step();

        Assert.Null(gauge.GetComponent<RundenTacho>());
        Assert.NotNull(gauge.GetComponent<HornButton>());
        Assert.NotNull(gauge.GetComponent<OilGuages.gaugestuff>());
        Assert.NotNull(gauge.GetComponent<meterscript>());
        Assert.NotNull(gauge.GetComponent<tosaveitemscript>());
    }

    [Fact]
    public void ConvertedCompassWithoutAttachableDropsTheComponent()
    {
        Host.Load("-155f195fyfw.dds");
        // Object.Destroy takes effect at the end of the frame, so a step runs before the compass
        // is loaded from the save.
        Object.Destroy(itemdatabase.d.gww2compass.GetComponent<attachablescript>());
        Frame.Step();
        var gauge = Host.Saved(Host.OilIds().First());
        Frame.Step();

        // The face is still added, but the gaugestuff component is expected to be gone.
        Assert.Null(gauge.GetComponent<OilGuages.gaugestuff>());
        Assert.NotNull(gauge.transform.Find("OilFace"));
    }

    [Fact]
    public void EmptyTexturePoolIsLoggedAndKeepsTheDefaults()
    {
        Host.Load("notes.txt");
        Assert.Empty(OilGuages.textures);
        var gauge = Host.Saved(Host.OilIds().First());
        var log = new StringWriter();
        var output = Console.Out;
        // Console output is captured to read the logged exception and is restored in finally, so
        // later tests print normally.
        Console.SetOut(log);
        try
        {
            Frame.Step();
        }
        finally
        {
            Console.SetOut(output);
        }

        // Picking from the empty pool throws, and the exception is logged; the low light is still
        // found, and the needles keep -155, 195 and white.
        Assert.Contains("OilGauges: System.IndexOutOfRangeException", log.ToString());
        var oil = gauge.GetComponent<OilGuages.gaugestuff>();
        Assert.NotNull(oil.lowLight);
        Assert.All(oil.meter.mutatok, stuff =>
        {
            Assert.Equal(-155f, stuff.mutato.minAngle);
            Assert.Equal(195f, stuff.mutato.maxAngle);
            Assert.Equal(Color.white, stuff.mutato.OffM.color);
        });
    }

    [Fact]
    public void SpawnerGoesEvenWhenTheSpawnFails()
    {
        Host.Load("-155f195fyfw.dds");
        // Pointing the compass prefab at gerror makes the spawn fail.
        itemdatabase.d.gww2compass = itemdatabase.d.gerror;

        var spawner = Object.Instantiate(itemdatabase.d.items.Last(), new Vector3(0, 0, 0), Quaternion.identity);
        Frame.Step();

        // The spawner is expected to be destroyed anyway, and no save entry is added.
        Assert.True(spawner == null);
        Assert.Empty(savedatascript.d.toSaveStuff);
    }
}
