/*
 * Defines a family of serializable color adjustments modelled on image-editor tools (color space,
 * levels, hue/saturation/lightness, brightness/contrast, color overlay, channel invert and alpha),
 * each mapping one Color to another. The abstract base class holds every adjustment formula as a
 * protected static helper. Each subclass stores its own settings and an isEnabled flag, and its
 * Apply override forwards those settings to the matching helper. When disabled, Apply hands back
 * the input color unchanged, so a caller can run a color through a fixed chain of adjustments and
 * only the enabled ones will change it. The constructors call Reset, so a new instance always
 * starts disabled with neutral or default settings.
 */
using UnityEngine;

namespace VacuumShaders.MeshMaterializer.ColorAdjustment
{
	/// <summary>
	/// Base of every adjustment; subclasses implement Apply and reuse the static helpers below,
	/// which are pure functions of their arguments and keep no state.
	/// </summary>
	[System.Serializable()]
	public abstract class CAData
	{
		/// <summary>
		/// Contract for subclasses: return the adjusted color, or the input itself when the
		/// adjustment is disabled.
		/// </summary>
		public abstract Color Apply(Color _srcColor);
		
		
		/// <summary>
		/// Brightness scales the color first, then contrast stretches or squeezes each channel
		/// around a per-channel pivot given by the three coefficients; the result is clamped to 0-1
		/// and keeps the source alpha.
		/// </summary>
		protected static Color Adjust_BrightnessContrast(Color _srcColor, float _brightness, float _contrast, float _redCoeff, float _greenCoeff, float _blueCoeff)
		{
			Color coefficients = new Color(_redCoeff, _greenCoeff, _blueCoeff, _srcColor.a);
			
			// Brightness in the -100..100 range becomes a multiplier: 20 gives 1.2, -100 gives 0
			// (black).
			Color c = _srcColor * ((_brightness + 100) * 0.01f);

			// Contrast 100 doubles each channel's distance from its pivot: 0.8 with pivot 0.5
			// becomes (0.3 * 2) + 0.5 = 1.1, which the next line clamps to 1; contrast -100
			// collapses every channel onto its pivot.
			c = (c - coefficients) * ((_contrast + 100) * 0.01f) + coefficients;
			
			return new Color(Mathf.Clamp01(c.r), Mathf.Clamp01(c.g), Mathf.Clamp01(c.b), _srcColor.a);
		}
		
		/// <summary>
		/// Rotates hue and scales saturation with a fixed 3x3 color matrix built from cos and sin
		/// of the hue angle, then lightens or darkens; channels are not clamped here, only alpha is
		/// copied from the source.
		/// </summary>
		protected static Color Adjust_HueSaturationLightness(Color _srcColor, float _hue, float _saturation, float _lightness)
		{
			//Negate Hue
			float hue = (_hue) * -1;

			//If saturation is higher than 0 => saturation/50 (lerp 1 - 2 => use first 50% of saturation slider) 
			//If saturation is lower than 0 => saturation/100 (lerp 0 - 1 => use second 50% of saturation slider) 
			float sat = _saturation <= 0 ? _saturation/100 + 1: _saturation/50 + 1;
			// Saturation -50 gives 0.5 and +50 gives 2, so the negative half of the slider
			// desaturates toward grey and the positive half boosts up to double.
			float light = _lightness * 0.01f;

			// Degrees are converted to radians; saturation multiplies both terms, so with
			// saturation 0 both are 0 and every channel reduces to the grey value 0.299r + 0.587g
			// + 0.114b.
			float cosHue = sat * Mathf.Cos(hue * 3.141593f / 180); 
			float sinHue = sat * Mathf.Sin(hue * 3.141593f / 180); 
						
			Color c = Color.clear;
			
			// With hue 0 and saturation 1 (cosHue 1, sinHue 0) the red and green rows reduce to
			// exactly r and g, and the blue row to b - 0.001r - 0.001g, so neutral settings return
			// very nearly the source.
			c.r = (0.2990f + 0.7010f * cosHue + 0.1680f * sinHue) * _srcColor.r + 
				  (0.5870f - 0.5870f * cosHue + 0.3300f * sinHue) * _srcColor.g + 
				  (0.1140f - 0.1140f * cosHue - 0.4970f * sinHue) * _srcColor.b ;
			
			c.g = (0.2990f - 0.2990f * cosHue  - 0.3280f * sinHue) * _srcColor.r + 
				  (0.5870f + 0.4130f * cosHue + 0.0350f * sinHue) * _srcColor.g + 
				  (0.1140f - 0.1140f * cosHue + 0.2920f * sinHue) * _srcColor.b ;
			
			c.b = (0.2990f - 0.3000f * cosHue + 1.2500f * sinHue) * _srcColor.r + 
				  (0.5870f - 0.5880f * cosHue - 1.0500f * sinHue) * _srcColor.g + 
				  (0.1140f + 0.8860f * cosHue - 0.2030f * sinHue) * _srcColor.b ;
						
			
			// Negative lightness multiplies toward black (-25 scales by 0.75); positive lightness
			// moves each channel toward white by that fraction.
			if(light < 0)
			{
				light = 1 + light;
				c.r *= light;
				c.g *= light;
				c.b *= light;
			}
			else 
			{
				// Lightness 50 moves a channel halfway to 1: 0.2 becomes 0.8 * 0.5 + 0.2 = 0.6.
				c.r = (1 - c.r) * light + (c.r);
				c.g = (1 - c.g) * light + (c.g);
				c.b = (1 - c.b) * light + (c.b);
			}
			
			c.a = _srcColor.a;
			
			return c;
		}
		
		
		/// <summary>
		/// Compound levels: the same 0-255 input/output range and gamma are applied to all three
		/// channels before sharing the common implementation.
		/// </summary>
		protected static Color Adjust_Level(Color _srcColor, float _inputMin, float _inputMax, float _inputGamma, float _outputMin, float _outputMax)
		{
			Color inputMin  = new Color(_inputMin/255.0f, _inputMin/255.0f, _inputMin/255.0f, 1f);
			Color inputMax  = new Color(_inputMax/255.0f, _inputMax/255.0f, _inputMax/255.0f, 1f);
			Color inputGamma = new Color(_inputGamma, _inputGamma, _inputGamma, 1f);
			Color outputMin  = new Color(_outputMin/255.0f, _outputMin/255.0f, _outputMin/255.0f, 1f);
			Color outputMax  = new Color(_outputMax/255.0f, _outputMax/255.0f, _outputMax/255.0f, 1f);
			
			return Adjust_Level(ref _srcColor, ref inputMin, ref inputMax, ref inputGamma, ref outputMin, ref outputMax);
		}
		
		
		/// <summary>
		/// Per-channel levels: each of R, G and B gets its own 0-255 ranges and gamma; gamma values
		/// are used as given, not divided by 255.
		/// </summary>
		protected static Color Adjust_Level(Color _srcColor, float _inputMinR, float _inputMinG, float _inputMinB, float _inputMaxR, float _inputMaxG, float _inputMaxB, float _inputGammaR, float _inputGammaG, float _inputGammaB, float _outputMinR, float _outputMinG, float _outputMinB, float _outputMaxR, float _outputMaxG, float _outputMaxB)
		{
			Color inputMin  = new Color(_inputMinR/255.0f, _inputMinG/255.0f, _inputMinB/255.0f, 1f);
			Color inputMax  = new Color(_inputMaxR/255.0f, _inputMaxG/255.0f, _inputMaxB/255.0f, 1f);
			Color inputGamma = new Color(_inputGammaR, _inputGammaG, _inputGammaB, 1f);
			Color outputMin  = new Color(_outputMinR/255.0f, _outputMinG/255.0f, _outputMinB/255.0f, 1f);
			Color outputMax  = new Color(_outputMaxR/255.0f, _outputMaxG/255.0f, _outputMaxB/255.0f, 1f);
			
			return Adjust_Level(ref _srcColor, ref inputMin, ref inputMax, ref inputGamma, ref outputMin, ref outputMax);
		}
		

		/// <summary>
		/// Shared levels math on 0-1 colors: remap the input range to 0-1, apply gamma, then map
		/// into the output range; alpha comes from the source.
		/// </summary>
		static Color Adjust_Level(ref Color _srcColor, ref Color _inputMin,  ref Color _inputMax, ref Color _inputGamma, ref Color _outputMin, ref Color _outputMax)
		{			
			//Work with the color almost the same as in Photoshop (the result is not exactly the same, I don't know the reason)
			//original PS algorithm: (input - inputMin) / (inputMax - inputMin)
			Color c1 = _srcColor - _inputMin;
			
			// Values below the input minimum are clamped to 0 before the division, so they land on
			// the output minimum.
			Color c2 = new Color(Mathf.Max(c1.r, 0), Mathf.Max(c1.g, 0), Mathf.Max(c1.b, 0), 1);
			
			Color c3 = _inputMax - _inputMin;
			
			// Example with input range 50..200 and source 0.5: (0.5 - 0.196) / (0.784 - 0.196)
			// gives about 0.517.
			Color c4 = new Color (c2.r/c3.r, c2.g/c3.g, c2.b / c3.b, 1);
			
			//Output color
			Color col = new Color(Mathf.Min(c4.r, 1), Mathf.Min(c4.g,1), Mathf.Min(c4.b, 1), 1);
			
			//Gamma correction
			Color c5 = new Color(1/_inputGamma.r, 1/_inputGamma.g, 1/_inputGamma.b, 1);
			// The exponent is 1/gamma, so gamma above 1 brightens midtones: with gamma 2 the 0.517
			// above becomes about 0.719.
			Color c6 = new Color(Mathf.Pow(col.r, c5.r), Mathf.Pow(col.g, c5.g), Mathf.Pow(col.b, c5.b), 1);
			
			//Original PS code: outputMin + c * (outputMax - outputMin);
			return new Color(Mathf.Lerp(_outputMin.r, _outputMax.r, c6.r), Mathf.Lerp(_outputMin.g, _outputMax.g, c6.g), Mathf.Lerp(_outputMin.b, _outputMax.b, c6.b), _srcColor.a);
		}
		
		
		/// <summary>
		/// Original returns the input; Linear and Gamma use Unity's Color.linear and Color.gamma
		/// conversions.
		/// </summary>
		protected static Color Adjust_ColorSpace(Color _srcColor, CAData_ColorSpace.COLOR_SPACE _colorSpace)
		{
			switch (_colorSpace) 
			{
				case CAData_ColorSpace.COLOR_SPACE.Original:
					return _srcColor;
				
				case CAData_ColorSpace.COLOR_SPACE.Linear:
					return _srcColor.linear;
				
				// Any enum value other than Original or Linear falls through to the gamma
				// conversion.
				default:
				case CAData_ColorSpace.COLOR_SPACE.Gamma:
					return _srcColor.gamma;
			}
		}
		
		/// <summary>
		/// Blends a fixed active color over the background (the color being adjusted) with the
		/// chosen mode, then mixes the blended result back with the background by the clamped
		/// intensity.
		/// </summary>
		protected static Color Adjust_ColorOverlay(Color _activeColor, Color _backgroundColor, CAData_ColorOverlay.BLEND_MODE _blendMode, float _blendIntensity)
		{
			Color result;
			switch (_blendMode) 
			{
				case CAData_ColorOverlay.BLEND_MODE.Normal: 
				{
					result = _activeColor;
					break;
				}
				
				case CAData_ColorOverlay.BLEND_MODE.Darken: 
				{
					// Most modes are wrapped in Saturate so each channel ends in 0-1; Normal and
					// Multiply are not.
					result = Saturate(Min(_activeColor, _backgroundColor));	
					break;
				}
				
				case CAData_ColorOverlay.BLEND_MODE.Multiply: 
				{
					result = _activeColor * _backgroundColor;	
					break;
				}
				
				case CAData_ColorOverlay.BLEND_MODE.ColorBurn: 
				{
					// Color burn and color dodge divide per channel by a term built from the
					// active color.
					result = Saturate(Color.white - Divide(Color.white - _backgroundColor, _activeColor));	
					break;
				}
				
				case CAData_ColorOverlay.BLEND_MODE.LinearBurn: 
				{
					result = Saturate(_activeColor + _backgroundColor - Color.white);	
					break;
				}
				
				case CAData_ColorOverlay.BLEND_MODE.Lighten: 
				{
					result = Saturate(Max(_activeColor, _backgroundColor));	
					break;
				}
				
				case CAData_ColorOverlay.BLEND_MODE.Screen: 
				{
					result = Saturate(Color.white - (Color.white - _activeColor) * (Color.white - _backgroundColor));	
					break;
				}
				
				case CAData_ColorOverlay.BLEND_MODE.ColorDodge: 
				{
					result = Saturate(Divide(_backgroundColor, Color.white - _activeColor));	
					break;
				}
				
				case CAData_ColorOverlay.BLEND_MODE.LinearDodge: 
				{
					result = Saturate(_activeColor + _backgroundColor);	
					break;
				}
				
				case CAData_ColorOverlay.BLEND_MODE.Overlay: 
				{
					// Overlay picks per channel by the background: above 0.5 uses the screen-like
					// branch, otherwise 2 * background * active. With background 0.75 and active
					// 0.5 the result is 1 - 0.5 * 0.5 = 0.75.
					result = Saturate(Step(ref _backgroundColor, Color.gray, Color.white - (Color.white - 2 * (_backgroundColor - Color.gray)) * (Color.white - _activeColor), 2 * _backgroundColor * _activeColor));
					break;
				}
				
				case CAData_ColorOverlay.BLEND_MODE.HardLight: 
				{
					// Hard light is overlay with the roles swapped: the active color chooses the
					// branch.
					result = Saturate(Step(ref _activeColor, Color.gray, Color.white - (Color.white - 2 * (_activeColor - Color.gray)) * (Color.white - _backgroundColor), 2 * _activeColor * _backgroundColor));
					break;
				}
				
				case CAData_ColorOverlay.BLEND_MODE.VividLight: 
				{
					// Vivid light: active above 0.5 takes the dodge-like first term, otherwise the
					// burn-like second term.
					result = Saturate(Step(ref _activeColor, Color.gray, Divide(_backgroundColor, (Color.white - _activeColor) * 2), Color.white - Divide((Color.white - _backgroundColor) * 0.5f, _activeColor)));
					break;
				}
				
				case CAData_ColorOverlay.BLEND_MODE.LinearLight: 
				{
					result = Saturate(Step(ref _activeColor, Color.gray, _backgroundColor + 2 * _activeColor - Color.white, _backgroundColor + 2 * (_activeColor - Color.gray)));
					break;
				}
				
				case CAData_ColorOverlay.BLEND_MODE.PinLight: 
				{
					result = Saturate(Step(ref _activeColor, Color.gray, Max(_backgroundColor, 2 * (_activeColor - Color.gray)), Min(_backgroundColor, 2 * _activeColor)));
					break;
				}
				
				case CAData_ColorOverlay.BLEND_MODE.HardMix: 
				{
					// Hard mix averages both colors and rounds each channel, so averages above 0.5
					// become 1 and below become 0.
					result = Saturate(Round(0.5f * (_activeColor + _backgroundColor)));
					break;
				}
				
				case CAData_ColorOverlay.BLEND_MODE.Difference: 
				{
					result = Saturate(Abs(_activeColor - _backgroundColor));
					break;
				}
				
				case CAData_ColorOverlay.BLEND_MODE.Exclusion: 
				{
					result = Saturate(Color.gray - 2 * (_activeColor - Color.gray) * (_backgroundColor - Color.gray));
					break;
				}
				
				case CAData_ColorOverlay.BLEND_MODE.Subtract: 
				{
					result = Saturate(_backgroundColor - _activeColor);	
					break;
				}
				
				case CAData_ColorOverlay.BLEND_MODE.Divide: 
				{
					result = Saturate(Divide(_backgroundColor, _activeColor));
					break;
				}
				
				// An enum value not listed above returns the background untouched and skips the
				// intensity mix.
				default: return _backgroundColor;
			}
				
			// The blended alpha is discarded so every mode leaves the source alpha as it was.
			result.a = _backgroundColor.a;
			
			// Intensity 1 returns the blend result, 0 returns the background, 0.25 moves a quarter
			// of the way.
			return Color.Lerp(_backgroundColor, result, Mathf.Clamp01(_blendIntensity));			
		}
		
		
		/// <summary>
		/// Flips only the selected RGB channels as 1 - value; alpha is never touched.
		/// </summary>
		protected static Color Adjust_Invert(Color _srcColor, bool _invertR, bool _invertG, bool _invertB)
		{
			Color invertedColor = _srcColor;
			
			//Invert color channels
			if(_invertR)
			{
				invertedColor.r = 1 - invertedColor.r;
			}
			
			if(_invertG)
			{
				invertedColor.g = 1 - invertedColor.g;
			}
			
			if(_invertB)
			{
				invertedColor.b = 1 - invertedColor.b;
			}
			
			return invertedColor;
		}
				
		
		/// <summary>
		/// Alpha pipeline in fixed order: optional invert, power, strength (clamped), offset
		/// (clamped); RGB pass through.
		/// </summary>
		protected static Color Adjust_Alpha(Color _srcColor, bool _invert, float _power, float _offset, float _strength)
		{
			float alpha = _srcColor.a;

			if(_invert)
			{
				alpha = 1 - alpha;
			}

			// Example: alpha 0.5 with power 2 gives 0.25, strength 2 gives 0.5, offset 0.1 gives
			// 0.6.
			alpha = Mathf.Pow(alpha, _power);
			
			alpha = Mathf.Clamp01(alpha * _strength);
			
			alpha = Mathf.Clamp01(alpha + _offset);
			
			return new Color(_srcColor.r, _srcColor.g, _srcColor.b, alpha);
		}
		
		
		/// <summary>
		/// Per-channel division that keeps the first color's alpha.
		/// </summary>
		static Color Divide(Color _c1, Color _c2) 
		{
			return new Color(_c1.r / _c2.r, _c1.g / _c2.g, _c1.b / _c2.b, _c1.a);
		}
		
		/// <summary>
		/// Per-channel selector: where the source channel exceeds the step channel take _c1, else
		/// _c2; alpha of the result is 1.
		/// </summary>
		static Color Step(ref Color _sourceColor, Color _step, Color _c1, Color _c2) 
		{
			return new Color(_sourceColor.r > _step.r ? _c1.r : _c2.r , _sourceColor.g > _step.g ? _c1.g :_c2.g, _sourceColor.b > _step.b ? _c1.b : _c2.b); 
		}
		
		/// <summary>
		/// Uses Mathf.Round per channel; alpha is set to 1.
		/// </summary>
		static Color Round(Color _sourceColor) 
		{
			return new Color(Mathf.Round(_sourceColor.r), Mathf.Round(_sourceColor.g), Mathf.Round(_sourceColor.b)); 
		}
		
		static Color Abs(Color _sourceColor) 
		{
			return new Color(Mathf.Abs(_sourceColor.r), Mathf.Abs(_sourceColor.g), Mathf.Abs(_sourceColor.b)); 
		}
		
		/// <summary>
		/// Min and Max compare RGB only and keep the first color's alpha.
		/// </summary>
		static Color Min(Color _c1, Color _c2)
		{
			return new Color(Mathf.Min(_c1.r, _c2.r), Mathf.Min(_c1.g, _c2.g), Mathf.Min(_c1.b, _c2.b), _c1.a);
		}
		
		static Color Max(Color _c1, Color _c2)
		{
			return new Color(Mathf.Max(_c1.r, _c2.r), Mathf.Max(_c1.g, _c2.g), Mathf.Max(_c1.b, _c2.b), _c1.a);
		}
		
		/// <summary>
		/// Clamps all four channels, alpha included, to 0-1.
		/// </summary>
		static Color Saturate(Color _srcColor)
		{
			return new Color(Mathf.Clamp01(_srcColor.r), Mathf.Clamp01(_srcColor.g), Mathf.Clamp01(_srcColor.b), Mathf.Clamp01(_srcColor.a));
		}
		
		
	}
	
	
	
	
	
	
	/// <summary>
	/// Converts between color spaces when enabled; the default Original setting returns the color
	/// even when enabled.
	/// </summary>
	[System.Serializable()]
	public class CAData_ColorSpace : CAData
	{	
		public bool isEnabled;							//Is this adjustment enabled?
		
		public COLOR_SPACE colorSpace;					//Color space - Original, Linear or Gamma
		
		public CAData_ColorSpace()
		{
			Reset();
		}
				
		public enum COLOR_SPACE
		{
			Original,
			Gamma,
			Linear
		}
		
		
		/// <summary>
		/// Disabled instances return the input, as every Apply override in this file does.
		/// </summary>
		public override Color Apply(Color _srcColor)
		{
			if(isEnabled)
			{
				return Adjust_ColorSpace(_srcColor, colorSpace);
			}
			return _srcColor;
		}
		
		/// <summary>
		/// Shared with the constructor; restores a disabled, no-op state.
		/// </summary>
		public void Reset()
		{
			isEnabled = false;
			
			colorSpace = COLOR_SPACE.Original;
		}
		
	}
	
	
	
	/// <summary>
	/// Photoshop-style levels with one compound setting set plus separate per-channel sets; channel
	/// selects which set is used.
	/// </summary>
	[System.Serializable()]
	public class CAData_Levels : CAData
	{	
		public bool isEnabled;							//Is this adjustment enabled?
		
		public CHANNEL channel;							//Compound or separated channel
		
		/// <summary>
		/// The 0-255 fields are divided by 255 before use; gamma fields are passed on unscaled.
		/// </summary>
		public float inputMin;							//All Channels(RGB) Min					[0-255]
		public float inputMax = 255;					//All Channels(RGB) Max					[0-255]
		[Range(0.1f, 3.0f)]
		public float inputGamma = 1;					//All Channels(RGB) Gamma					[0.1 - 3.0]
		public float outputMin;							//All Channels(RGB) Out Min				[0-255]
		public float outputMax = 255;					//All Channels(RGB) Out Max				[0-255]
		public float inputMinR;							//Red Channel Min 						[0-255]
		public float inputMaxR = 255;					//Red Channel Max 						[0-255]
		[Range(0.1f, 3.0f)]
		public float inputGammaR = 1;					//Red Channel Gamma 						[0.1 - 3.0]
		public float outputMinR;						//Red Channel Out Min						[0-255]
		public float outputMaxR = 255;					//Red Channel Out Max						[0-255]
		public float inputMinG;							//Green Channel Min 						[0-255]
		public float inputMaxG = 255;					//Green Channel Max 						[0-255]
		[Range(0.1f, 3.0f)]
		public float inputGammaG = 1;					//Green Channel Gamma 					[0.1 - 3.0]
		public float outputMinG;						//Green Channel Out Min					[0-255]
		public float outputMaxG = 255;					//Green Channel Out Max					[0-255]
		public float inputMinB;							//Blue Channel Min 						[0-255]
		public float inputMaxB = 255;					//Blue Channel Max 						[0-255]
		[Range(0.1f, 3.0f)]
		public float inputGammaB = 1;					//Blue Channel Gamma 						[0.1 - 3.0]
		public float outputMinB;						//Blue Channel Out Min					[0-255]
		public float outputMaxB = 255;					//Blue Channel Out Max					[0-255]
					
		public CAData_Levels()
		{
			Reset();
		}
		
		/// <summary>
		/// Only the compound set is read when channel is RGB; the per-channel fields are ignored
		/// then, and vice versa.
		/// </summary>
		public override Color Apply(Color _srcColor)
		{
			if(isEnabled)
			{
				if(channel == CHANNEL.RGB)
				{
					return Adjust_Level(_srcColor, inputMin, inputMax, inputGamma, outputMin, outputMax);
				}
				else
				{
					// For R, G or B alike, all three per-channel sets are applied together, and
					// since their defaults are identity only edited channels change.
					return Adjust_Level(_srcColor, inputMinR, inputMinG, inputMinB, inputMaxR, inputMaxG, inputMaxB, inputGammaR, inputGammaG, inputGammaB, outputMinR, outputMinG, outputMinB, outputMaxR, outputMaxG, outputMaxB);
				}
			}
			return _srcColor;
		}
		
		/// <summary>
		/// Resets both the compound and the per-channel sets to the identity mapping 0-255 in,
		/// gamma 1, 0-255 out.
		/// </summary>
		public void Reset()
		{
			isEnabled = false;

			channel = CHANNEL.RGB;
			
			inputMin = 0;
			inputMax = 255;
			inputGamma = 1;
			outputMin = 0;
			outputMax = 255;
			
			inputMinR = 0;
			inputMaxR = 255;
			inputGammaR = 1;
			outputMinR = 0;
			outputMaxR = 255;
			
			inputMinG = 0;
			inputMaxG = 255;
			inputGammaG = 1;
			outputMinG = 0;
			outputMaxG = 255;
			
			inputMinB = 0;
			inputMaxB = 255;
			inputGammaB = 1;
			outputMinB = 0;
			outputMaxB = 255;
		}
		
		
		public enum CHANNEL
		{
			RGB,
			
			R,
			G,
			B,
		}
	}
	
	
	
	
	
	
	/// <summary>
	/// Hue/saturation/lightness adjustment whose all-zero defaults are the neutral setting.
	/// </summary>
	[System.Serializable()]
	public class CAData_HueSaturationLightness : CAData
	{
		public bool isEnabled;								//Is this adjustment enabled?
		
		[Range(-180,180)]
		public float hue;									//Hue [-180, 180]
		[Range(-100,100)]
		public float saturation;							//Saturation [-100, 100]
		[Range(-100, 100)]
		public float lightness;								//Lightness	[-100, 100]
		
					
		public CAData_HueSaturationLightness()
		{
			Reset();
		}
		
		/// <summary>
		/// The three slider values are passed as they are; the conversion to factors happens in the
		/// base helper.
		/// </summary>
		public override Color Apply(Color _srcColor)
		{
			if(isEnabled)
			{
				return Adjust_HueSaturationLightness(_srcColor, hue, saturation, lightness);
			}
			return _srcColor;
		}
		
		public void Reset()
		{
			isEnabled = false;
			
			hue = 0;
			saturation = 0;
			lightness = 0;
		}
	}
	
	
	
	
	
	
	/// <summary>
	/// Brightness/contrast adjustment; the coefficient fields set the per-channel pivot contrast
	/// works around.
	/// </summary>
	[System.Serializable()]
	public class CAData_BrightnessContrast : CAData
	{
		public bool isEnabled;								//Is this adjustment enabled?
		
		[Range(-100,100)]
		public float brightness;							//Brightness [-100, 100]
		[Range(-100,100)]
		public float contrast;								//Contract [-100, 100]
		/// <summary>
		/// 0.5 keeps contrast centered on mid-grey; a lower value moves that channel's pivot toward
		/// black.
		/// </summary>
		[Range(0, 1)]
		public float redCoeff = 0.5f;						//Red Channel lerp (from grey level) [0 - 1]
		[Range(0, 1)]
		public float greenCoeff = 0.5f;						//Green Channel lerp (from grey level) [0 - 1]
		[Range(0, 1)]
		public float blueCoeff = 0.5f;						//Blue Channel lerp (from grey level) [0 - 1]
			
		
		public CAData_BrightnessContrast()
		{
			Reset();
		}
		
		public override Color Apply(Color _srcColor)
		{
			if(isEnabled)
			{
				return Adjust_BrightnessContrast(_srcColor, brightness, contrast, redCoeff, greenCoeff, blueCoeff);
			}
			return _srcColor;
		}
		
		public void Reset()
		{
			isEnabled = false;
			
			brightness = 0;
			contrast = 0;
			redCoeff = 0.5f;
			greenCoeff = 0.5f;
			blueCoeff = 0.5f;
		}
	}
	
	
	
	
	
	
	/// <summary>
	/// Blends the stored color over the incoming color using the selected blend mode.
	/// </summary>
	[System.Serializable()]
	public class CAData_ColorOverlay : CAData
	{
		public bool isEnabled;
		
		public BLEND_MODE blendMode;						//Blend Mode
				
		/// <summary>
		/// Acts as the active (top) color; the color passed to Apply is the background.
		/// </summary>
		public Color color;									//Blend Color
		
		[Range(0,1)]
		public float blendIntensity;						//Blend Intensity

		
		public CAData_ColorOverlay()
		{
			Reset();
		}
		
		//Blend modes
		public enum BLEND_MODE
	    {
	        Normal,
	        Darken,
	        Multiply,		
	        ColorBurn,		
	        LinearBurn,		
	        Lighten,		
	        Screen,			
	        ColorDodge,	
	        LinearDodge,	
	        Overlay,			
	        HardLight,		
	        VividLight,		
	        LinearLight,	
	        PinLight,		
	        HardMix,			
	        Difference,	
	        Exclusion,
	        Subtract,
	        Divide,
	    }
		
		
		
		
		/// <summary>
		/// Passes the stored color as the active color and the incoming color as the background.
		/// </summary>
		public override Color Apply(Color _srcColor)
		{
			if(isEnabled)
			{
				return Adjust_ColorOverlay(color, _srcColor, blendMode, blendIntensity);
			}
			return _srcColor;
		}
		
		/// <summary>
		/// Defaults to Normal mode with red at full intensity, so enabling without edits replaces
		/// RGB with red while keeping alpha.
		/// </summary>
		public void Reset()
		{
			isEnabled = false;
			
			blendMode = BLEND_MODE.Normal;
			
			color = Color.red;
			
			blendIntensity = 1;
		}
	}
	
	
	
	
	
	
	/// <summary>
	/// Per-channel RGB inversion adjustment.
	/// </summary>
	[System.Serializable()]
	public class CAData_Invert : CAData
	{
		public bool isEnabled;								//Is this adjustment enabled?
		
		public bool invertR;								//Invert Red?
		public bool invertG;								//Invert Green?
		public bool invertB;								//Invert Blue?
		
		public CAData_Invert()
		{
			Reset();
		}
		
		
		public override Color Apply(Color _srcColor)
		{
			if(isEnabled)
			{
				return Adjust_Invert(_srcColor, invertR, invertG, invertB);
			}
			return _srcColor;
		}
		
		
		/// <summary>
		/// All three channels default to inverted, so enabling alone gives a full RGB negative.
		/// </summary>
		public void Reset()
		{
			isEnabled = false;
			
			invertR = true;
			invertG = true;
			invertB = true;
		}
	}
	
	
	
	
	
	
	/// <summary>
	/// Reshapes only the alpha channel.
	/// </summary>
	[System.Serializable()]
	public class CAData_Alpha : CAData
	{
		public bool isEnabled;							//Is this adjustment enabled?
		
		public bool invert;								//Invert alpha?
		
		/// <summary>
		/// Defaults of power 1, strength 1, offset 0 and no invert leave alpha unchanged when
		/// enabled.
		/// </summary>
		public float power;								//Alpha Power		[x > 0]
		[Range(-1,1)]
		public float offset;							//_srcColor.a + offset	[-1-1]
		
		public float strength;							//Alpha * strenght		[x > 0]
		
		public CAData_Alpha()
		{
			Reset();
		}
		
		
		/// <summary>
		/// Forwards all four alpha settings to the base helper, which applies them in its fixed
		/// order.
		/// </summary>
		public override Color Apply(Color _srcColor)
		{
			if(isEnabled)
			{
				return Adjust_Alpha(_srcColor, invert, power, offset, strength);
			}
			
			return _srcColor;
		}
		
		public void Reset()
		{
			isEnabled = false;
			
			invert = false;
			
			power = 1;
			offset = 0;
			
			strength = 1;
		}
	}
}
