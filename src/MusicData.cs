/*
 * The song component on the root of a music bundle's prefab: the clip, its thumbnail, and from
 * the bundle's text files the metadata with the lyric phrases (ParseJSON) and the beat times in
 * seconds, one a line (ParseBeatTimes).
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class MusicData : MonoBehaviour
{
	public class PhrasesJSON
	{
		public float start;
		public float end;
		public string line;
	}

	public TextAsset jsonFile;
	public TextAsset beatTimesFile;
	public AudioClip MusicClip;
	public Texture2D thumbTexture;

	public ContentJSON data { get; private set; }
	public List<float> beatTimes { get; private set; }
	public List<PhrasesJSON> lyricList { get; private set; }

	public void ParseJSON() {
		JObject json = JObject.Parse(jsonFile.text);
		data = json.ToObject<ContentJSON>();
		lyricList = json["lyrics"].ToObject<List<PhrasesJSON>>();
	}

	public void ParseBeatTimes() {
		beatTimes = beatTimesFile.text.Split('\n').Where(l => l.Trim().Length > 0)
			.Select(l => float.Parse(l, CultureInfo.InvariantCulture)).ToList();
	}
}
