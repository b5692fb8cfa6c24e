/*
 * The metadata of a song or template bundle, read from the bundle's data.json by MusicData and
 * TemplateData. A lock set in PlayerPrefs ("<id>IsLocked", written by ContentDownload from the
 * server's list) overrides the bundle's own flag.
 */
using UnityEngine;

public class ContentJSON
{
	public string id;
	public string title;
	public long position;
	public bool locked;
	public long numberOfParticipants;

	public bool GetIsLocked() {
		if (PlayerPrefs.HasKey(id + "IsLocked")) {
			return PlayerPrefs.GetInt(id + "IsLocked") == 1;
		}
		return locked;
	}
}
