// Tests of the Util helpers and a Monolith request's JSON round trip.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Monolith.GameLiftClientAPI;
using UnityEngine;
using Util;
using Xunit;

public class UtilTests
{
    [Fact]
    public void Math_WrapsAnglesAndTestsRects()
    {
        Assert.Equal(1.5f * Mathf.PI, Util.Math.WrapRadians(-0.5f * Mathf.PI), 4);
        Assert.Equal(0.25f, Util.Math.WrapRadians(2 * Mathf.PI + 0.25f), 4);
        Assert.Equal(8f, Util.Math.UintPow(2f, 3));
        Assert.True(Util.Math.RectOverlaps(Vector2.zero, Vector2.one, Vector2.one, new Vector2(2, 2)));
        Assert.False(Util.Math.RectOverlaps(Vector2.zero, Vector2.one, new Vector2(1.1f, 0), new Vector2(2, 1)));
    }

    [Fact]
    public void Formatting_ScoreAndTimeAlive()
    {
        Assert.Equal("1,234,567", Formatting.FormatScore(1234567));
        Assert.Equal("999", Formatting.FormatScore(999));
        Assert.Equal("1:05", Formatting.FormatTimeAlive(65));
        Assert.Equal("1:00:09", Formatting.FormatTimeAlive(3609));
    }

    [Fact]
    public void ColorHelper_EnclosesTextInHexColor()
    {
        Assert.Equal("<color=#FF8000>hi</color>", ColorHelper.EncloseRichTextColor("hi", new Color(1f, 0.5f, 0f)));
    }

    [Fact]
    public void Serialization_ColorAndVectorReadBack()
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        Serialization.WriteColor(new Color(0.1f, 0.2f, 0.3f, 0.4f), writer);
        Serialization.WriteVector2(new Vector2(-3, 7.5f), writer);
        stream.Position = 0;
        var reader = new BinaryReader(stream);

        Color c = reader.ReadColor();
        Vector2 v = Serialization.ReadVector2(reader);

        Assert.Equal(new[] { 0.1f, 0.2f, 0.3f, 0.4f }, new[] { c.r, c.g, c.b, c.a });
        Assert.Equal(new[] { -3f, 7.5f }, new[] { v.x, v.y });
    }

    [Fact]
    public void Misc_RemovesEmojis()
    {
        Assert.Equal("ann", Misc.RemoveEmojis("a\uD83D\uDE00nn\u2764"));
        Assert.Equal('\0', Misc.RemoveEmojis('\u263A'));
    }

    [Fact]
    public void Misc_RandomDictionaryValuesGivesEachValueOnce()
    {
        var values = Misc.RandomDictionaryValues(new Dictionary<int, string> { { 1, "a" }, { 2, "b" }, { 3, "c" } });
        Assert.Equal(new[] { "a", "b", "c" }, values.OrderBy(v => v).ToArray());
    }

    [Fact]
    public void GO_ReportsWhetherTheStateChanged()
    {
        var go = new GameObject("g");
        Assert.False(go.Activate());
        Assert.True(go.Deactivate());
        Assert.False(GO.SetActive(go, false));
        Assert.False(go.activeSelf);
    }

    [Fact]
    public void PlayRequest_JsonRoundTrip()
    {
        var request = new PlayRequest
        {
            Function = "play",
            Params = new PlayRequest.PlayGameParams { QueueName = "eu", PlayerId = "p1", PlayerData = "{}" }
        };

        var back = JsonUtility.FromJson<PlayRequest>(JsonUtility.ToJson(request));

        Assert.Equal("play", back.Function);
        Assert.Equal("eu", back.Params.QueueName);
        Assert.Equal("p1", back.Params.PlayerId);
        Assert.Equal("TCP", back.Params.Protocol);
    }
}
