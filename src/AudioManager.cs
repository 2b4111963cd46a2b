using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the named sounds and themes of the game. Nothing plays while the user turned sound off
/// or while it is temporarily muted (pause).
/// </summary>
public class AudioManager : MonoBehaviour
{
	[System.Serializable]
	public class NamedAudio
	{
		public string name;
		public AudioSource audioSource;
	}

	public NamedAudio[] sounds = new NamedAudio[0];
	public NamedAudio[] themes = new NamedAudio[0];

	protected Dictionary<int, AudioSource> channels = new Dictionary<int, AudioSource>();
	protected bool tempMuted = false;

	protected bool CanPlay()
	{
		return GameManager.Instance.soundsOn && !tempMuted;
	}

	protected AudioSource Find(NamedAudio[] list, string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		NamedAudio found = System.Array.Find(list, audio => audio.name == name);
		return found != null ? found.audioSource : null;
	}

	public void PlaySound(string name)
	{
		AudioSource source = Find(sounds, name);
		if (source != null && CanPlay())
		{
			source.Play();
		}
	}

	public void PlayTheme(string name)
	{
		PlayThemeInChannel(name, 0);
	}

	/// <summary>
	/// The theme replaces the one playing in the channel; an empty or unknown name leaves the
	/// channel silent.
	/// </summary>
	public void PlayThemeInChannel(string name, int channel)
	{
		AudioSource current;
		if (channels.TryGetValue(channel, out current) && current != null)
		{
			current.Stop();
		}
		AudioSource source = Find(themes, name);
		channels[channel] = source;
		if (source != null && CanPlay())
		{
			source.Play();
		}
	}

	protected void Stop(NamedAudio[] list)
	{
		foreach (NamedAudio audio in list)
		{
			if (audio.audioSource != null) audio.audioSource.Stop();
		}
	}

	public void StopAllThemes()
	{
		Stop(themes);
		channels.Clear();
	}

	public void StopAll()
	{
		Stop(sounds);
		Stop(themes);
	}

	/// <summary>
	/// Mutes without touching the user's sound choice; unmuting resumes the channel themes.
	/// </summary>
	public void TempMute(bool mute)
	{
		tempMuted = mute;
		foreach (AudioSource source in channels.Values)
		{
			if (source == null) continue;
			if (mute) source.Stop();
			else if (CanPlay()) source.Play();
		}
		if (mute)
		{
			Stop(sounds);
		}
	}
}
