/*
 * Mirrors a colour into eight text fields: four for RGBA and four for hue, saturation, brightness
 * and alpha via HSBColor, each shown as an integer scaled by 256. The getters turn the text back
 * into 0..1 floats. SetRGBA or SetTSLA builds a colour from one group and hands it to the scene's
 * UIColorPanel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIRVBTab : MonoBehaviour
{
	[SerializeField] private TMP_InputField RougeInputField;
	[SerializeField] private TMP_InputField VertInputField;
	[SerializeField] private TMP_InputField BleuInputField;
	[SerializeField] private TMP_InputField RGBAlphaInputField;
	[SerializeField] private TMP_InputField TeinteInputField;
	[SerializeField] private TMP_InputField SaturationInputField;
	[SerializeField] private TMP_InputField LuminositeInputField;
	[SerializeField] private TMP_InputField TSLAlphaInputField;

	public void SetTabColor(Color c)
	{
		// Truncates after scaling by 256, so 0.5 shows 128 and 1 shows 256; each field is
		// rewritten only when its text differs.
		var st = ((int)(c.r * 256)).ToString();
		if (RougeInputField.text != st)
			RougeInputField.text = st;

		st = ((int)(c.g * 256)).ToString();
		if (VertInputField.text != st)
			VertInputField.text = st;

		st = ((int)(c.b * 256)).ToString();
		if (BleuInputField.text != st)
			BleuInputField.text = st;

		st = ((int)(c.a * 256)).ToString();
		if (RGBAlphaInputField.text != st)
			RGBAlphaInputField.text = st;

		var hsbc = new HSBColor(c);
		st = ((int)(hsbc.h * 256)).ToString();
		if (TeinteInputField.text != st)
			TeinteInputField.text = st;

		st = ((int)(hsbc.s * 256)).ToString();
		if (SaturationInputField.text != st)
			SaturationInputField.text = st;

		st = ((int)(hsbc.b * 256)).ToString();
		if (LuminositeInputField.text != st)
			LuminositeInputField.text = st;

		st = ((int)(hsbc.a * 256)).ToString();
		if (TSLAlphaInputField.text != st)
			TSLAlphaInputField.text = st;
	}

	public float GetTeinte()
	{
		// Clamped to 0..255 and then divided by 256, so 128 reads back as 0.5 and 256 as 255/256 ≈
		// 0.996. Empty text gives 0, and non-numeric text makes int.Parse throw.
		if (TeinteInputField.text != string.Empty)
			return Mathf.Clamp(int.Parse(TeinteInputField.text), 0, 255) / 256f;
		return 0;
	}

	public float GetSaturation()
	{
		if (SaturationInputField.text != string.Empty)
			return Mathf.Clamp(int.Parse(SaturationInputField.text), 0, 255) / 256f;
		return 0;
	}

	public float GetLuminosite()
	{
		if (LuminositeInputField.text != string.Empty)
			return Mathf.Clamp(int.Parse(LuminositeInputField.text), 0, 255) / 256f;
		return 0;
	}

	public float GetTSLAlpha()
	{
		if (TSLAlphaInputField.text != string.Empty)
			return Mathf.Clamp(int.Parse(TSLAlphaInputField.text), 0, 255) / 256f;
		return 0;
	}

	public float GetRouge()
	{
		if (RougeInputField.text != string.Empty)
			return Mathf.Clamp(int.Parse(RougeInputField.text), 0, 255) / 256f;
		return 0;
	}

	public float GetVert()
	{
		if (VertInputField.text != string.Empty)
			return Mathf.Clamp(int.Parse(VertInputField.text), 0, 255) / 256f;
		return 0;
	}

	public float GetBleu()
	{
		if (BleuInputField.text != string.Empty)
			return Mathf.Clamp(int.Parse(BleuInputField.text), 0, 255) / 256f;
		return 0;
	}

	public float GetRVBAlpha()
	{
		if (RGBAlphaInputField.text != string.Empty)
			return Mathf.Clamp(int.Parse(RGBAlphaInputField.text), 0, 255) / 256f;
		return 0;
	}

	public void SetRGBA()
	{
		SetcolorRGB(new Color(GetRouge(), GetVert(), GetBleu(), GetRVBAlpha()));
	}

	public void SetTSLA()
	{
		SetcolorRGB(new HSBColor(GetTeinte(), GetSaturation(), GetLuminosite(), GetTSLAlpha()));
	}

	public void SetcolorRGB(HSBColor c)
	{
		SetcolorRGB(c.ToColor());
	}

	public void SetcolorRGB(Color c)
	{
		// Looks up the object named ColorPanel on every call, so it must exist and carry a
		// UIColorPanel.
		GameObject.Find("ColorPanel").GetComponent<UIColorPanel>()
			.OnClickColorPresetButton(c, true);
	}
	public void SetColor(HSBColor hsbc)
	{
	}
}
