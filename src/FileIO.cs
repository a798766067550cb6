/*
 * Reads and writes the options and the player progress as XML files in
 * Application.persistentDataPath, each through a new XmlSerializer for its type. SaveOptions
 * writes the current Options.Instance.
 */
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public static class FileIO
{
	static string OptionsPath {
		get { return Path.Combine(Application.persistentDataPath, "Options.xml"); }
	}

	static string ProgressPath {
		get { return Path.Combine(Application.persistentDataPath, "PlayerProgress.xml"); }
	}

	public static Options LoadOptions()
	{
		return Load<Options>(OptionsPath);
	}

	public static void SaveOptions()
	{
		Save(OptionsPath, Options.Instance);
	}

	public static PlayerProgress LoadProgress()
	{
		// A missing progress file gives null rather than an exception.
		if (!File.Exists(ProgressPath))
			return null;
		return Load<PlayerProgress>(ProgressPath);
	}

	public static void SaveProgress(PlayerProgress progress)
	{
		Save(ProgressPath, progress);
	}

	static T Load<T>(string path)
	{
		using (FileStream stream = File.OpenRead(path))
		{
			return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
		}
	}

	static void Save<T>(string path, T data)
	{
		// CreateDirectory does nothing if the folder exists, and File.Create replaces any earlier
		// file.
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		using (FileStream stream = File.Create(path))
		{
			new XmlSerializer(typeof(T)).Serialize(stream, data);
		}
	}
}
