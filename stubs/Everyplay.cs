// Stand-in for Everyplay, the game recording and sharing service, which can't be had here: it keeps
// the recording's metadata and prints what its sharing and replay screens would show.
using System;
using System.Collections.Generic;
using System.Linq;

public static class Everyplay
{
	static readonly Dictionary<string, object> metadata = new Dictionary<string, object>();

	public static event Action RecordingStarted, RecordingStopped;

	public static void StartRecording() => RecordingStarted?.Invoke();
	public static void StopRecording() => RecordingStopped?.Invoke();
	public static void SetMetadata(string key, object value) => metadata[key] = value;
	public static void ShowSharingModal() => Console.WriteLine("share recording: " + Metadata());
	public static void PlayLastRecording() => Console.WriteLine("replay recording: " + Metadata());

	static string Metadata() => string.Join(", ", metadata.Select(m => m.Key + " " + m.Value));
}
