/*
 * Tests the settings library: a file round trip through every typed setter with nested
 * dictionaries and collections, getters that use their fallback only for a missing key, JSON
 * readers that accept only strings, arrays and objects, and the JSON object writer's output and
 * error wrapping. Each test works on its own temp folder or in memory.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Thorlabs.TELDEVIA.CoreInterfaces;
using Thorlabs.TELDEVIA.Settings;
using Xunit;

public class SettingsTests
{
    enum Speed { Slow, Fast }

    [Fact]
    public void FromFileCreatesTheFileAndSaveWritesBackToIt()
    {
        // "new folder" does not exist yet, so FromFile has to create the folder as well as the
        // file.
        string path = Path.Combine(TempFolder.Make(), "new folder", "settings.json");
        ISettingDictionary settings = SettingDictionary.FromFile(path);
        Assert.True(File.Exists(path));
        Assert.Empty(settings);

        settings.SetAsBool("On", true);
        settings.SetAsDouble("Ratio", 1.5);
        settings.SetAsDecimal("Opacity", 50.5m);
        settings.SetAsUInt("Count", 7);
        settings.SetAsLong("Offset", -3);
        settings.SetAsEnum("Speed", Speed.Fast);
        // The embedded quotes check that escaping survives writing and reading.
        settings.SetAsString("Name", "a \"quoted\" name");
        var inner = new SettingDictionary();
        inner.SetAsString("Folder", "/tmp");
        settings.Add("Inner", inner);
        // A collection inside a collection checks nesting below the top level.
        var list = new SettingCollection { new SettingString("x"), new SettingCollection { new SettingString("y") } };
        settings.Add("List", list);
        // Save writes back to the path the dictionary was loaded from, so no path is passed here.
        settings.Save();

        ISettingDictionary read = SettingDictionary.FromFile(path);
        Assert.True(read.GetAsBool("On", false));
        Assert.Equal(1.5, read.GetAsDouble("Ratio", 0));
        Assert.Equal(50.5m, read.GetAsDecimal("Opacity", 0));
        Assert.Equal(7u, read.GetAsUInt("Count", 0));
        Assert.Equal(-3L, read.GetAsLong("Offset", 0));
        Assert.Equal(Speed.Fast, read.GetAsEnum("Speed", Speed.Slow));
        Assert.Equal("a \"quoted\" name", read.GetAsString("Name", null));
        Assert.Equal("/tmp", ((ISettingDictionary)read["Inner"]).GetAsString("Folder", null));
        var readList = (ISettingCollection)read["List"];
        Assert.Equal("x", ((ISettingString)readList[0]).Value);
        Assert.Equal("y", ((ISettingString)((ISettingCollection)readList[1])[0]).Value);
        // Equal JSON text shows that no value or nesting was lost or changed on the way through
        // the file.
        Assert.Equal(settings.ToJSONString(), read.ToJSONString());

        // A bare file name is a file in the working directory.
        string workingDirectory = Environment.CurrentDirectory;
        // The working directory is process-wide, so finally restores it even when an assertion
        // fails.
        try
        {
            Environment.CurrentDirectory = Path.GetDirectoryName(path);
            SettingDictionary.FromFile("bare.json");
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(path), "bare.json")));
        }
        finally
        {
            Environment.CurrentDirectory = workingDirectory;
        }
    }

    [Fact]
    public void GettersFallBackOnlyForAMissingKey()
    {
        var settings = new SettingDictionary();
        // Fallbacks are returned only because the keys are absent.
        Assert.Equal(9u, settings.GetAsUInt("Missing", 9));
        Assert.Equal(Speed.Slow, settings.GetAsEnum("Missing", Speed.Slow));
        Assert.Equal("fallback", settings.GetAsString("Missing", "fallback"));

        settings.SetAsString("Bad", "not a number");
        // A present but unparsable value throws instead of falling back, for numbers, booleans and
        // enums alike.
        Assert.Throws<FormatException>(() => settings.GetAsUInt("Bad", 9));
        Assert.Throws<FormatException>(() => settings.GetAsBool("Bad", true));
        Assert.Throws<ArgumentException>(() => settings.GetAsEnum("Bad", Speed.Slow));
        settings.Add("Nested", new SettingDictionary());
        // A nested dictionary is not a string setting, so the cast fails even though a fallback
        // was given.
        Assert.Throws<InvalidCastException>(() => settings.GetAsString("Nested", "fallback"));
        settings.SetAsString("Null", null);
        // A stored null counts as present, so null comes back rather than the fallback.
        Assert.Null(settings.GetAsString("Null", "fallback"));
    }

    static ISettingDictionary Parse(string json)
    {
        var reader = new JsonTextReader(new StringReader(json));
        // Moves the reader onto the opening token, where FromJsonTextReader expects to begin.
        reader.Read();
        return SettingDictionary.FromJsonTextReader(reader);
    }

    [Fact]
    public void ReadersRejectTokensTheyDoNotTake()
    {
        // The readers accept only strings, arrays and objects, so numbers, booleans and nulls
        // inside a list are all rejected.
        Assert.Equal("Expected JSON String, StartArray, or StartObject token.", Assert.Throws<InvalidOperationException>(() => Parse("{\"n\": 5}")).Message);
        Assert.Throws<InvalidOperationException>(() => Parse("{\"b\": true}"));
        Assert.Throws<InvalidOperationException>(() => Parse("{\"l\": [\"a\", null]}"));
        // A top-level array is not read as a dictionary.
        Assert.Throws<InvalidOperationException>(() => Parse("[\"a\"]"));
        var reader = new JsonTextReader(new StringReader("{}"));
        reader.Read();
        // The collection reader rejects an object token.
        Assert.Throws<InvalidOperationException>(() => SettingCollection.FromJsonTextReader(reader));
        // A repeated key keeps its last value.
        Assert.Equal("v", Parse("{\"k\": \"first\", \"k\": \"v\"}").GetAsString("k", null));
    }

    [Fact]
    public void WriteObjectToFileInJson()
    {
        string path = Path.Combine(TempFolder.Make(), "object.json");
        JsonUtilities.WriteObjectToFileInJson(new { Name = "camera", Count = 2 }, path);
        // Output is compact, with properties in declaration order.
        Assert.Equal("{\"Name\":\"camera\",\"Count\":2}", File.ReadAllText(path));

        Assert.Throws<InvalidOperationException>(() => JsonUtilities.WriteObjectToFileInJson(1, null));
        // Creating a file under a path that names a file fails, and the writer wraps that error
        // with a fixed prefix.
        var error = Assert.Throws<InvalidOperationException>(() => JsonUtilities.WriteObjectToFileInJson(1, Path.Combine(path, "under a file.json")));
        Assert.StartsWith("Error writing object to disk as JSON: ", error.Message);
    }
}
