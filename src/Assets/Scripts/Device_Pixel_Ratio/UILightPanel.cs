/*
 * Edits one scene light through sliders and toggles, and keeps three copies of its settings in
 * step: the UI widgets, private fields that mirror them, and the shared My3DplayerManager values.
 * SetPanel binds the ModelScene3DLight and runs SetUIvalue, which loads the manager values into
 * the widgets and fields, then pushes them to the light through ApplyLightParameters. Handlers for
 * intensity, angles and hue write to the manager right away. The light object itself changes only
 * in ApplyLightParameters or in the shadow handlers, which call UpdateLight. The manager stores
 * the colour as a hex string, and the panel edits it as hue, saturation and value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UILightPanel : MonoBehaviour
{
	[SerializeField] private Toggle ToggleFixLight;
	[SerializeField] private Slider IntensitySlider;
	[SerializeField] private Slider HorAngleSlider;
	[SerializeField] private Slider VerAngleSlider;
	[SerializeField] private Slider HueColorSlider;
	[SerializeField] private Image HueColorSliderHandle;
	[SerializeField] private Slider SaturationColorSlider;
	[SerializeField] private Image SaturationColorSliderBackground;
	[SerializeField] private Slider ValueColorSlider;
	[SerializeField] private Toggle NoneToggle;

	/// <summary>
	/// These are the pending settings that ApplyLightParameters copies onto the light; they follow
	/// the widgets, not the light.
	/// </summary>
	private bool _lockAssembly;
	private float _intensity;
	private float _horizontalOrientation;
	private float _verticalOrientation;
	private Color _color;

	/// <summary>
	/// SetPanel sets this field. SetShadowUIValue, ApplyLightParameters, UpdateLight and the shadow
	/// handlers all dereference it, so SetPanel must run first.
	/// </summary>
	private ModelScene3DLight ms3dl;

	public void SetPanel(ModelScene3DLight light)
	{
		this.ms3dl = light;
		SetUIvalue();
	}

	public void SetUIvalue()
	{
		SetAnchorageUIValue();
		SetIntensityUIValue();
		SetAngleUIValue();
		SetColorUIValue();
		SetShadowUIValue();
		// Runs last so that the light and the manager receive exactly the values just loaded into
		// the fields.
		ApplyLightParameters();
	}

	private void UpdateLight()
	{
		// Pushes the light's m_ fields into effect; the notification goes out only in model viewer
		// mode.
		ms3dl.ApplyConfig();

		if (AbstractControler.IsModelViewerMode)
		{
			ViewEditor.Instance.SendNotification("INTERNALM3PSYSAZA_NOTIFLight");
		}
	}

	public void SetAnchorageUIValue()
	{
		ToggleFixLight.Set(My3DplayerManager.Instance.IsFixedLight, false);
		this._lockAssembly = My3DplayerManager.Instance.IsFixedLight;
	}

	public void SetIntensityUIValue()
	{
		IntensitySlider.value = My3DplayerManager.Instance.LightIntensity;
		_intensity = My3DplayerManager.Instance.LightIntensity;
	}

	public void SetAngleUIValue()
	{
		HorAngleSlider.value = My3DplayerManager.Instance.LightHorizontalOrientation;
		VerAngleSlider.value = My3DplayerManager.Instance.LightVerticalOrientation;

		_horizontalOrientation = My3DplayerManager.Instance.LightHorizontalOrientation;
		_verticalOrientation = My3DplayerManager.Instance.LightVerticalOrientation;
	}

	public void SetColorUIValue()
	{
		Color color;
		// The manager holds the colour without a leading hash, so one is added here before
		// parsing.
		ColorUtility.TryParseHtmlString("#" + My3DplayerManager.Instance.LightColor, out color);

		RGBToHSV(color, out var h, out var s, out var v);

		// Hue 0 comes from greys and pure reds alike. Keeping the slider's current hue stops it
		// jumping to the left end, for instance when a colour loses all saturation.
		if (h == 0)
		{
			h = HueColorSlider.value;
		}

		HueColorSlider.value = h;

		// The handle and the saturation track show the pure hue at full saturation and value, e.g.
		// h 0.5 gives cyan (0,1,1).
		HueColorSliderHandle.color = HSVToRGB(h, 1f, 1f);

		SaturationColorSliderBackground.color = HueColorSliderHandle.color;

		SaturationColorSlider.value = s;

		ValueColorSlider.value = v;

		_color = color;
	}

	public void SetShadowUIValue()
	{
		// The toggle is on only for Soft; None and Hard both show it off.
		if (ms3dl.m_shadowType == LightShadows.Soft)
		{
			NoneToggle.Set(true, false);
		}
		else
		{
			NoneToggle.Set(false, false);
		}
	}

	/// <summary>
	/// Resets the widgets and fields but does not call ApplyLightParameters itself.
	/// </summary>
	private void ResetLightParametersAsDefault()
	{
		ResetAnchorageUIValue();
		ResetAngleUIValue();
		ResetColorUIValue();
		ResetIntensityUIValue();
	}

	public void ResetAnchorageUIValue()
	{
		ToggleFixLight.Set(false, false);
		this._lockAssembly = false;
	}

	public void ResetIntensityUIValue()
	{
		IntensitySlider.value = My3DplayerManager.LIGHTINTENSITYDEFAULT;
		_intensity = My3DplayerManager.LIGHTINTENSITYDEFAULT;
	}

	public void ResetAngleUIValue()
	{
		HorAngleSlider.value = My3DplayerManager.LIGHTHORIZONTALORIENTATIONDEFAULT;
		VerAngleSlider.value = My3DplayerManager.LIGHTVERTICALORIENTATIONDEFAULT;

		_horizontalOrientation = My3DplayerManager.LIGHTHORIZONTALORIENTATIONDEFAULT;
		_verticalOrientation = My3DplayerManager.LIGHTVERTICALORIENTATIONDEFAULT;
	}

	public void ResetColorUIValue()
	{
		Color color;
		// Same steps as SetColorUIValue, but starting from a fixed default colour string instead
		// of the manager value.
		ColorUtility.TryParseHtmlString("#E5D0D0FF", out color);

		RGBToHSV(color, out var h, out var s, out var v);

		if (h == 0)
		{
			h = HueColorSlider.value;
		}

		HueColorSlider.value = h;

		HueColorSliderHandle.color = HSVToRGB(h, 1f, 1f);

		SaturationColorSliderBackground.color = HueColorSliderHandle.color;

		SaturationColorSlider.value = s;

		ValueColorSlider.value = v;

		_color = color;
	}

	public void OnClickReinitializeLight()
	{
		ResetLightParametersAsDefault();
	}

	public void OnValueChangedIntensityLightValue(float f)
	{
		_intensity = f;
		My3DplayerManager.Instance.LightIntensity = _intensity;
	}

	public void OnValueChangedHorAngleLightValue(float f)
	{
		_horizontalOrientation = f;
		My3DplayerManager.Instance.LightHorizontalOrientation = _horizontalOrientation;
	}

	public void OnValueChangedVerAngleLightValue(float f)
	{
		_verticalOrientation = f;
		My3DplayerManager.Instance.LightVerticalOrientation = _verticalOrientation;
	}

	public void OnValueChangedHueColorLightValue(float f)
	{
		float h;
		float s;
		float v;

		// Converts the current colour so that its saturation and value are kept, replaces only the
		// hue, and stores the result in the manager as RGBA hex. SetColorUIValue then rereads that
		// value to recolour the handle and the track.
		RGBToHSV(_color, out h, out s, out v);
		h = f;

		_color = HSVToRGB(h, s, v);

		My3DplayerManager.Instance.LightColor =
			ColorUtility.ToHtmlStringRGBA(_color);

		SetColorUIValue();
	}

	public void OnValueChangedSaturationColorLightValue(float f)
	{
		var h = HueColorSlider.value;
		var s = f;
		var v = ValueColorSlider.value;

		// Saturation and value changes update only _color; the manager colour is written later in
		// ApplyLightParameters.
		_color = HSVToRGB(h, s, v);
	}

	public void OnValueChangedValueColorLightValue(float f)
	{
		float h;
		float s;
		float v;

		h = HueColorSlider.value;
		s = SaturationColorSlider.value;
		v = f;

		_color = HSVToRGB(h, s, v);
	}

	public void OnValueChangedValueFixedValue(bool b)
	{
		this._lockAssembly = b;
	}

	public void OnValueChangedValueShadowValue(bool b)
	{
		// This toggle reaches only None and Soft; Hard comes from
		// OnValueChangedValueHardShadowValue.
		if (b == false)
		{
			ms3dl.m_shadowType = LightShadows.None;
		}
		else
		{
			ms3dl.m_shadowType = LightShadows.Soft;
		}

		UpdateLight();
	}

	public void OnValueChangedValueNoShadowValue()
	{
		ms3dl.m_shadowType = LightShadows.None;
		UpdateLight();
	}

	public void OnValueChangedValueSoftShadowValue()
	{
		ms3dl.m_shadowType = LightShadows.Soft;
		UpdateLight();
	}

	public void OnValueChangedValueHardShadowValue()
	{
		ms3dl.m_shadowType = LightShadows.Hard;
		UpdateLight();
	}

	/// <summary>
	/// Picks the largest channel and passes it along with the other two in wheel order. Blue wins
	/// only when strictly largest, and green wins when it is above red, so (0,1,1) is treated as
	/// green and (1,1,0) as red.
	/// </summary>
	private static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
	{
		if (rgbColor.b > rgbColor.g && rgbColor.b > rgbColor.r)
		{
			RGBToHSVHelper(4f, rgbColor.b, rgbColor.r, rgbColor.g, out H, out S, out V);
		}
		else if (rgbColor.g > rgbColor.r)
		{
			RGBToHSVHelper(2f, rgbColor.g, rgbColor.b, rgbColor.r, out H, out S, out V);
		}
		else
		{
			RGBToHSVHelper(0f, rgbColor.r, rgbColor.g, rgbColor.b, out H, out S, out V);
		}
	}

	private static void RGBToHSVHelper(float offset, float dominantcolor, float colorone, float colortwo, out float H,
		out float S, out float V)
	{
		// Value is the largest channel. Hue is the offset plus the difference of the other two
		// divided by their spread, then divided by 6. Example: (1,0.5,0) gives offset 0, delta 1,
		// S 1, H 0.5/6 ≈ 0.083.
		V = dominantcolor;
		if (V != 0f)
		{
			float minComponent;
			if (colorone > colortwo)
			{
				minComponent = colortwo;
			}
			else
			{
				minComponent = colorone;
			}

			var delta = V - minComponent;
			if (delta != 0f)
			{
				S = delta / V;
				H = offset + (colorone - colortwo) / delta;
			}
			else
			{
				S = 0f;
				H = offset + (colorone - colortwo);
			}

			H = H / 6f;

			// Red-dominant colours with blue above green give a negative hue, e.g. (1,0,0.5) gives
			// -0.083, which wraps to 0.917.
			if (H < 0f)
			{
				H = H + 1f;
				return;
			}
		}
		else
		{
			S = 0f;
			H = 0f;
		}
	}

	private static Color HSVToRGB(float H, float S, float V)
	{
		var rgb = Color.white;
		if (S == 0f)
		{
			rgb.r = V;
			rgb.g = V;
			rgb.b = V;
		}
		else if (V == 0f)
		{
			rgb.r = 0f;
			rgb.g = 0f;
			rgb.b = 0f;
		}
		else
		{
			rgb.r = 0f;
			rgb.g = 0f;
			rgb.b = 0f;
			// Splits the hue into six sectors, with sectorFraction as the position inside one.
			// Example: H 0.5 gives sector 3 and fraction 0, so case 4 yields (p,q,V) = (0,1,1) at
			// full saturation and value.
			var hueSector = H * 6f;
			var sectorIndex = (int) Mathf.Floor(hueSector);
			var sectorFraction = hueSector - sectorIndex;
			var p = V * (1f - S);
			var q = V * (1f - S * sectorFraction);
			var t = V * (1f - S * (1f - sectorFraction));
			// The +1 shift lets case 0 catch a hue just below 0 and case 7 catch H = 1; H = 1
			// gives (V,p,p), red again. A hue outside that range leaves all three channels at 0.
			switch (sectorIndex + 1)
			{
				case 0:
					rgb.r = V;
					rgb.g = p;
					rgb.b = q;
					break;
				case 1:
					rgb.r = V;
					rgb.g = t;
					rgb.b = p;
					break;
				case 2:
					rgb.r = q;
					rgb.g = V;
					rgb.b = p;
					break;
				case 3:
					rgb.r = p;
					rgb.g = V;
					rgb.b = t;
					break;
				case 4:
					rgb.r = p;
					rgb.g = q;
					rgb.b = V;
					break;
				case 5:
					rgb.r = t;
					rgb.g = p;
					rgb.b = V;
					break;
				case 6:
					rgb.r = V;
					rgb.g = p;
					rgb.b = q;
					break;
				case 7:
					rgb.r = V;
					rgb.g = t;
					rgb.b = p;
					break;
			}

			// Keeps each channel within 0..1 when S or V arrive outside that range.
			rgb.r = Mathf.Clamp(rgb.r, 0f, 1f);
			rgb.g = Mathf.Clamp(rgb.g, 0f, 1f);
			rgb.b = Mathf.Clamp(rgb.b, 0f, 1f);
		}

		return rgb;
	}

	public void ApplyLightParameters()
	{
		ms3dl.m_fixed = _lockAssembly;
		ms3dl.m_intensity = _intensity;
		// Horizontal orientation drives rotation about y, and vertical orientation drives rotation
		// about x.
		ms3dl.m_rotation.y = _horizontalOrientation;
		ms3dl.m_rotation.x = _verticalOrientation;
		ms3dl.m_color = _color;

		My3DplayerManager.Instance.IsFixedLight = _lockAssembly;
		My3DplayerManager.Instance.LightIntensity = _intensity;
		My3DplayerManager.Instance.LightHorizontalOrientation = _horizontalOrientation;
		My3DplayerManager.Instance.LightVerticalOrientation = _verticalOrientation;
		My3DplayerManager.Instance.LightColor = ColorUtility.ToHtmlStringRGBA(_color);

		UpdateLight();
	}
}
