/*
 * Checks each vertex-colour adjustment on its own: set its fields, Apply it to a fixed colour, and
 * compare all four channels with hand-worked values within 0.001. A changed formula, clamp or
 * channel mapping therefore shows up as a numeric mismatch in one named channel. The last two
 * tests cover rules shared by every adjustment: a disabled adjustment returns its input, and the
 * copy constructors clamp some fields into range.
 */
using UnityEngine;
using VacuumShaders.VertexColorAdjustments;
using Xunit;
using M = VacuumShaders.VertexColorAdjustments.Adjust_ColorOverlay.BLEND_MODE;

namespace Tests;

using Assert = Xunit.Assert;

// J79: each adjustment applied to a colour; expected values worked out by hand from the formulas.
public class ColorAdjustmentsTests {
	/// <summary>
	/// Expected channels come first and the actual colour last. Each channel is asserted separately
	/// so a failure names the channel.
	/// </summary>
	static void Near(float r, float g, float b, float a, Color c) {
		Assert.Equal(r, c.r, 1e-3f); Assert.Equal(g, c.g, 1e-3f);
		Assert.Equal(b, c.b, 1e-3f); Assert.Equal(a, c.a, 1e-3f);
	}

	[Fact]
	public void ColorSpace_UsesTheSrgbCurves_AndKeepsAlpha() {
		var adj = new Adjust_ColorSpace { isEnabled = true, colorSpace = Adjust_ColorSpace.COLOR_SPACE.Linear };
		// ((0.5 + 0.055) / 1.055)^2.4 = 0.2140; 0.02 is on the straight part: 0.02 / 12.92.
		Near(0.2140f, 0.001548f, 1f, 0.3f, adj.Apply(new Color(0.5f, 0.02f, 1f, 0.3f)));
		adj.colorSpace = Adjust_ColorSpace.COLOR_SPACE.Gamma;
		// 1.055 * 0.2140^(1/2.4) - 0.055 = 0.5; 0.001 * 12.92.
		Near(0.5f, 0.01292f, 1f, 0.3f, adj.Apply(new Color(0.21404f, 0.001f, 1f, 0.3f)));
	}

	[Fact]
	public void Levels_Rgb_MapsInputRangeGammaAndOutputRange() {
		// The levels fields are on a 0–255 scale: 51 and 204 are 0.2 and 0.8 as fractions.
		var adj = new Adjust_Levels { isEnabled = true, inputMin = 51, inputMax = 204, inputGamma = 2, outputMin = 51, outputMax = 204 };
		// r: (0.5 - 0.2) / 0.6 = 0.5, ^(1/2) = 0.7071, 0.2 + 0.6 * 0.7071 = 0.6243.
		// g is below the input min (0 -> output min 0.2); b is above the input max (1 -> 0.8).
		Near(0.6243f, 0.2f, 0.8f, 0.4f, adj.Apply(new Color(0.5f, 0.1f, 0.9f, 0.4f)));
	}

	[Fact]
	public void Levels_PerChannel_UsesTheRgbSetsAndIgnoresTheCommonOne() {
		// inputMaxR 127.5 is 0.5 as a fraction. The common inputMin of 100 would shift every
		// channel if it were read, so the expected values prove it is ignored in per-channel mode.
		var adj = new Adjust_Levels { isEnabled = true, channel = Adjust_Levels.CHANNEL.R, inputMin = 100,
			inputMaxR = 127.5f, outputMinG = 255, outputMaxG = 0, inputGammaB = 0.5f };
		// r: 0.25 / 0.5 = 0.5; g: output reversed, lerp(1, 0, 0.25) = 0.75; b: 0.5^(1/0.5) = 0.25.
		Near(0.5f, 0.75f, 0.25f, 0.6f, adj.Apply(new Color(0.25f, 0.25f, 0.5f, 0.6f)));
	}

	[Theory]
	[InlineData(0, -100, 0, 1, 0, 0, 0.299f, 0.299f, 0.299f)]        // saturation -100: luma weights, grey
	[InlineData(0, 0, 50, 0.4f, 0.4f, 0.4f, 0.7f, 0.7f, 0.6996f)]    // (1 - 0.4) * 0.5 + 0.4; blue row is 0.4 - 0.002 * 0.4 first
	[InlineData(0, 0, -50, 0.4f, 0.8f, 0.2f, 0.2f, 0.4f, 0.0994f)]   // halved; blue 0.2 - 0.001 * 1.2 = 0.1988 first
	[InlineData(180, 0, 0, 1, 0, 0, -0.402f, 0.598f, 0.599f)]        // cos = -1: 0.299 - 0.701, 0.299 + 0.299, 0.299 + 0.3; not clamped
	public void HueSaturationLightness(float hue, float sat, float light, float r, float g, float b, float er, float eg, float eb) {
		// Columns: hue, saturation and lightness; then the input r, g, b; then the expected r, g,
		// b. Alpha is fixed at 0.5 and must pass through.
		var adj = new Adjust_HueSaturationLightness { isEnabled = true, hue = hue, saturation = sat, lightness = light };
		Near(er, eg, eb, 0.5f, adj.Apply(new Color(r, g, b, 0.5f)));
	}

	[Theory]
	[InlineData(0, 50, 0.5f, 0.65f, 0.95f, 0.05f)]   // (c - 0.5) * 1.5 + 0.5
	[InlineData(50, 0, 0.5f, 0.9f, 1f, 0.3f)]        // c * 1.5, clamped to 1
	[InlineData(-100, 0, 0.5f, 0f, 0f, 0f)]          // factor 0
	[InlineData(0, -100, 0.5f, 0.5f, 0.5f, 0.5f)]    // everything goes to the pivot
	[InlineData(0, 100, 1f, 0.2f, 1f, 0f)]           // red pivot 1: (0.6 - 1) * 2 + 1; others clamped
	public void BrightnessContrast(float brightness, float contrast, float redPivot, float er, float eg, float eb) {
		// Only the red pivot is varied. Green and blue keep the default of 0.5, the same default
		// the copy-constructor test shows for blueCoeff.
		var adj = new Adjust_BrightnessContrast { isEnabled = true, brightness = brightness, contrast = contrast, redCoeff = redPivot };
		Near(er, eg, eb, 0.3f, adj.Apply(new Color(0.6f, 0.8f, 0.2f, 0.3f)));
	}

	// Overlay 0.8/0.4/0.5 (above, below and at the 0.5 step) on vertex colour 0.5/0.6/0.2, alpha 0.7 kept.
	[Theory]
	[InlineData(M.Normal, 1, 0.8f, 0.4f, 0.5f)]
	[InlineData(M.Normal, 0.25f, 0.575f, 0.55f, 0.275f)]
	[InlineData(M.Darken, 1, 0.5f, 0.4f, 0.2f)]
	[InlineData(M.Multiply, 1, 0.4f, 0.24f, 0.1f)]
	[InlineData(M.ColorBurn, 1, 0.375f, 0f, 0f)]
	[InlineData(M.LinearBurn, 1, 0.3f, 0f, 0f)]
	[InlineData(M.Lighten, 1, 0.8f, 0.6f, 0.5f)]
	[InlineData(M.Screen, 1, 0.9f, 0.76f, 0.6f)]
	[InlineData(M.ColorDodge, 1, 1f, 1f, 0.4f)]
	[InlineData(M.LinearDodge, 1, 1f, 1f, 0.7f)]
	[InlineData(M.Overlay, 1, 0.8f, 0.52f, 0.2f)]
	[InlineData(M.HardLight, 1, 0.8f, 0.48f, 0.2f)]
	[InlineData(M.VividLight, 1, 1f, 0.5f, 0.2f)]
	[InlineData(M.LinearLight, 1, 1f, 0.4f, 0.2f)]
	[InlineData(M.PinLight, 1, 0.6f, 0.6f, 0.2f)]
	[InlineData(M.HardMix, 1, 1f, 0f, 0f)]      // g averages to 0.5, rounded to even
	[InlineData(M.Difference, 1, 0.3f, 0.2f, 0.3f)]
	[InlineData(M.Exclusion, 1, 0.5f, 0.52f, 0.5f)]
	[InlineData(M.Subtract, 1, 0f, 0.2f, 0f)]
	[InlineData(M.Divide, 1, 0.625f, 1f, 0.4f)]
	public void ColorOverlay(M mode, float intensity, float er, float eg, float eb) {
		// The overlay colour's alpha of 1 plays no part in the result. Intensity mixes from the
		// vertex colour towards the blended one: for Normal at 0.25, red is 0.5 + 0.25 × (0.8 −
		// 0.5) = 0.575.
		var adj = new Adjust_ColorOverlay { isEnabled = true, blendMode = mode, blendIntensity = intensity, color = new Color(0.8f, 0.4f, 0.5f, 1f) };
		Near(er, eg, eb, 0.7f, adj.Apply(new Color(0.5f, 0.6f, 0.2f, 0.7f)));
	}

	[Fact]
	public void Invert_FlipsTheChosenChannelsOnly() {
		// Only green is turned off, so red 0.2 → 0.8 and blue 1 → 0 while green stays 0.7; alpha
		// is not touched.
		var adj = new Adjust_Invert { isEnabled = true, invertG = false };
		Near(0.8f, 0.7f, 0f, 0.5f, adj.Apply(new Color(0.2f, 0.7f, 1f, 0.5f)));
	}

	[Theory]
	[InlineData(false, 2, 2, 0.1f, 0.42f)]   // 0.4^2 = 0.16, * 2 = 0.32, + 0.1
	[InlineData(true, 1, 1, 0, 0.6f)]        // 1 - 0.4
	[InlineData(false, 0, 0.5f, -0.2f, 0.3f)] // power 0 gives 1
	[InlineData(false, 1, 3, 0.2f, 1f)]      // 1.2 clamped
	[InlineData(false, 1, 1, -0.5f, 0f)]     // -0.1 clamped
	public void Alpha(bool invert, float power, float strength, float offset, float expected) {
		// Only alpha changes; the fixed r, g, b of 0.1, 0.2, 0.3 must come back as they went in.
		var adj = new Adjust_Alpha { isEnabled = true, invert = invert, power = power, strength = strength, offset = offset };
		Near(0.1f, 0.2f, 0.3f, expected, adj.Apply(new Color(0.1f, 0.2f, 0.3f, 0.4f)));
	}

	[Fact]
	public void DisabledAdjustment_ReturnsItsInput() {
		var c = new Color(0.3f, 0.6f, 0.9f, 0.4f);
		// Each adjustment is given a setting that would alter the colour, but isEnabled stays
		// false, so Apply must return a colour exactly equal to c.
		Base[] all = { new Adjust_ColorSpace(), new Adjust_Levels { inputGamma = 2 },
			new Adjust_HueSaturationLightness { hue = 90 }, new Adjust_BrightnessContrast { brightness = 50 },
			new Adjust_ColorOverlay(), new Adjust_Invert(), new Adjust_Alpha { power = 0 } };
		foreach (Base adj in all) Assert.Equal(c, adj.Apply(c));
	}

	[Fact]
	public void CopyConstructors_ClampIntoRange() {
		// Hue 200 → 180, saturation -150 → -100, lightness 120 → 100. The brightness/contrast
		// coefficients clamp into 0–1, and an unset coefficient copies as 0.5.
		var hsl = new Adjust_HueSaturationLightness(new Adjust_HueSaturationLightness { isEnabled = true, hue = 200, saturation = -150, lightness = 120 });
		Assert.Equal((true, 180f, -100f, 100f), (hsl.isEnabled, hsl.hue, hsl.saturation, hsl.lightness));
		var bc = new Adjust_BrightnessContrast(new Adjust_BrightnessContrast { brightness = 150, contrast = -101, redCoeff = 2, greenCoeff = -1 });
		Assert.Equal((100f, -100f, 1f, 0f, 0.5f), (bc.brightness, bc.contrast, bc.redCoeff, bc.greenCoeff, bc.blueCoeff));
		// inputGamma 5 clamps to 3 and inputGammaR 0 to 0.1.
		var lv = new Adjust_Levels(new Adjust_Levels { inputGamma = 5, inputGammaR = 0, inputMax = 300 });
		Assert.Equal((3f, 0.1f, 300f), (lv.inputGamma, lv.inputGammaR, lv.inputMax)); // only gammas are clamped
		Assert.Equal(1f, new Adjust_ColorOverlay(new Adjust_ColorOverlay { blendIntensity = 1.5f }).blendIntensity);
		// Strength -1 rises to 0 and offset 3 falls to 1.
		var al = new Adjust_Alpha(new Adjust_Alpha { power = 2, strength = -1, offset = 3 });
		Assert.Equal((2f, 0f, 1f), (al.power, al.strength, al.offset)); // power is copied as is
	}
}
