/*
 * Each test builds one colour adjustment, enables it, sets a few fields and checks Apply on a
 * fixed colour. Channels are compared within 0.001, not exactly. Several tests change fields on
 * the same instance and assert again, so each later assert depends on the settings left by the
 * earlier steps. The source alpha of 0.5 comes back unchanged from every adjustment except the
 * alpha one.
 */
using UnityEngine;
using VacuumShaders.MeshMaterializer.ColorAdjustment;
using Xunit;

namespace MMGeneratorTests
{
    public class ColorAdjustmentTests
    {
        /// <summary>
        /// All four channels differ and none is 0 or 1, so a swapped channel, a clamp or a change
        /// to alpha shows up in the result.
        /// </summary>
        static readonly Color source = new Color(0.6f, 0.4f, 0.2f, 0.5f);

        /// <summary>
        /// The channels are compared as arrays, so a failure reports the whole colour.
        /// </summary>
        static void Same(float _r, float _g, float _b, float _a, Color _actual)
        {
            Assert.Equal(new[] { _r, _g, _b, _a }, new[] { _actual.r, _actual.g, _actual.b, _actual.a }, new FloatClose());
        }

        class FloatClose : System.Collections.Generic.IEqualityComparer<float>
        {
            public bool Equals(float _x, float _y) => System.Math.Abs(_x - _y) < 1e-3f;
            /// <summary>
            /// A tolerant comparer cannot hash by value, because two values within 0.001 of each
            /// other must hash alike. A constant 0 keeps that rule.
            /// </summary>
            public int GetHashCode(float _value) => 0;
        }

        [Fact]
        public void DisabledAdjustments_ReturnTheirInput()
        {
            // isEnabled is left at its default here. Equality is exact, so a disabled adjustment
            // must not even round the colour.
            CAData[] adjustments = { new CAData_ColorSpace(), new CAData_Levels(), new CAData_HueSaturationLightness(), new CAData_BrightnessContrast(), new CAData_ColorOverlay(), new CAData_Invert(), new CAData_Alpha() };

            Assert.All(adjustments, _adjustment => Assert.Equal(source, _adjustment.Apply(source)));
        }

        [Fact]
        public void ColorSpace_ConvertsRgbToLinearOrGamma()
        {
            CAData_ColorSpace colorSpace = new CAData_ColorSpace();
            colorSpace.isEnabled = true;
            colorSpace.colorSpace = CAData_ColorSpace.COLOR_SPACE.Linear;

            // This is the sRGB curve: 0.6 → ((0.6 + 0.055) / 1.055)^2.4 ≈ 0.3185. Alpha is not
            // converted.
            Same(0.3185f, 0.1329f, 0.0331f, 0.5f, colorSpace.Apply(source));

            colorSpace.colorSpace = CAData_ColorSpace.COLOR_SPACE.Gamma;
            // Gamma maps the linear values back to the source, so the two modes undo each other
            // within the tolerance.
            Same(0.6f, 0.4f, 0.2f, 0.5f, colorSpace.Apply(new Color(0.3185f, 0.1329f, 0.0331f, 0.5f)));
        }

        [Fact]
        public void Levels_MapsTheInputRangeThroughGammaOntoTheOutputRange()
        {
            CAData_Levels levels = new CAData_Levels();
            levels.isEnabled = true;
            // The input and output levels use a 0..255 scale, so 51 is 0.2 and, below, 127.5 is
            // 0.5. Green traces as (0.4 - 0.2) / 0.8 = 0.25, then 0.25^(1/2) = 0.5, then × 0.5 =
            // 0.25.
            levels.inputMin = 51;
            levels.inputGamma = 2;
            levels.outputMax = 127.5f;

            // (0.6 - 0.2) / 0.8 = 0.5, 0.5^(1/2) = 0.707, then onto 0..0.5; 0.2 is at the minimum.
            Same(0.3536f, 0.25f, 0, 0.5f, levels.Apply(source));

            // With channel R, red and blue stay at their source values. Green follows outputMaxG
            // down to 0. From this step on, the per-channel fields apply and the shared ones set
            // above do not.
            levels.channel = CAData_Levels.CHANNEL.R;
            levels.outputMaxG = 0;
            Same(0.6f, 0, 0.2f, 0.5f, levels.Apply(source));
        }

        [Fact]
        public void HueSaturationLightness_DesaturatesToLumaAndLightensToWhite()
        {
            CAData_HueSaturationLightness hsl = new CAData_HueSaturationLightness();
            hsl.isEnabled = true;
            // At -100, the result is the Rec. 601 luma: 0.299·0.6 + 0.587·0.4 + 0.114·0.2 ≈ 0.4366
            // in every channel.
            hsl.saturation = -100;

            float luma = 0.299f * 0.6f + 0.587f * 0.4f + 0.114f * 0.2f;
            Same(luma, luma, luma, 0.5f, hsl.Apply(source));

            hsl.saturation = 0;
            hsl.lightness = 100;
            Same(1, 1, 1, 0.5f, hsl.Apply(source));

            hsl.lightness = -50;
            // Negative lightness scales each channel toward black: -50 halves 0.6, 0.4 and 0.2.
            Same(0.3f, 0.2f, 0.1f, 0.5f, hsl.Apply(source));
        }

        [Fact]
        public void BrightnessContrast_ScalesThenSpreadsAroundThePivot()
        {
            CAData_BrightnessContrast brightnessContrast = new CAData_BrightnessContrast();
            brightnessContrast.isEnabled = true;
            brightnessContrast.brightness = 50;

            // Brightness 50 multiplies by 1.5, so 0.6 becomes 0.9.
            Same(0.9f, 0.6f, 0.3f, 0.5f, brightnessContrast.Apply(source));

            brightnessContrast.brightness = 0;
            brightnessContrast.contrast = 100;
            // Contrast 100 doubles the distance from 0.5. For example, 0.6 → 0.7 and 0.4 → 0.3.
            // Blue would reach -0.1, so the expected 0 shows the result is clamped.
            Same(0.7f, 0.3f, 0, 0.5f, brightnessContrast.Apply(source));
        }

        /// <summary>
        /// The overlay is mid grey over (0.6, 0.4, 0.2). Normal at 0.5 lerps halfway: 0.55.
        /// Multiply gives 0.6 × 0.5 = 0.3. Screen gives 1 - 0.4 × 0.5 = 0.8. HardMix gives 1 where
        /// source + 0.5 ≥ 1 and 0 elsewhere.
        /// </summary>
        [Theory]
        [InlineData(CAData_ColorOverlay.BLEND_MODE.Normal, 0.5f, 0.55f, 0.45f, 0.35f)]
        [InlineData(CAData_ColorOverlay.BLEND_MODE.Multiply, 1, 0.3f, 0.2f, 0.1f)]
        [InlineData(CAData_ColorOverlay.BLEND_MODE.Screen, 1, 0.8f, 0.7f, 0.6f)]
        [InlineData(CAData_ColorOverlay.BLEND_MODE.HardMix, 1, 1, 0, 0)]
        public void ColorOverlay_BlendsItsColourOverTheSourceAndKeepsTheAlpha(CAData_ColorOverlay.BLEND_MODE _mode, float _intensity, float _r, float _g, float _b)
        {
            CAData_ColorOverlay overlay = new CAData_ColorOverlay();
            overlay.isEnabled = true;
            overlay.blendMode = _mode;
            overlay.color = new Color(0.5f, 0.5f, 0.5f, 1);
            overlay.blendIntensity = _intensity;

            // The overlay colour has alpha 1, yet the result keeps the source's 0.5.
            Same(_r, _g, _b, 0.5f, overlay.Apply(source));
        }

        [Fact]
        public void Invert_InvertsTheChosenChannelsOnly()
        {
            CAData_Invert invert = new CAData_Invert();
            invert.isEnabled = true;
            // invertR and invertB keep their defaults. The expected 1 - 0.6 = 0.4 and 1 - 0.2 =
            // 0.8 show both are on.
            invert.invertG = false;

            Same(0.4f, 0.4f, 0.8f, 0.5f, invert.Apply(source));
        }

        [Fact]
        public void Alpha_InvertsThenPowersThenScalesThenOffsetsWithClamping()
        {
            CAData_Alpha alpha = new CAData_Alpha();
            alpha.isEnabled = true;
            alpha.power = 2;
            alpha.strength = 3;

            // 0.5^2 = 0.25, then × 3 = 0.75.
            Same(0.6f, 0.4f, 0.2f, 0.75f, alpha.Apply(source));

            alpha.offset = 0.5f;
            // 0.75 + 0.5 = 1.25, which is clamped to 1.
            Same(0.6f, 0.4f, 0.2f, 1, alpha.Apply(source));

            alpha.invert = true;
            alpha.power = 1;
            alpha.strength = 1;
            alpha.offset = 0;
            // With invert on and power, strength and offset neutral, alpha 0.2 becomes 1 - 0.2 =
            // 0.8.
            Same(0.6f, 0.4f, 0.2f, 0.8f, alpha.Apply(new Color(0.6f, 0.4f, 0.2f, 0.2f)));
        }
    }
}
