/*
 * Adjusts a single Unity Color in several ways: brightness and contrast, hue, saturation and
 * lightness, levels, color space conversion, blend-mode overlay, channel inversion and alpha
 * shaping. The abstract Base declares Apply and holds stateless static routines that each build a
 * new Color from their arguments. Each Adjust_ subclass stores its settings as serializable fields
 * with an isEnabled switch, a Reset to defaults and a copy constructor. Its Apply forwards those
 * fields to one Base routine. Because every Apply takes and returns a Color, adjustments can be
 * chained by feeding one result into the next, and the chain order changes the outcome.
 */
using UnityEngine;

namespace VacuumShaders.VertexColorAdjustments
{
	[System.Serializable]
	public abstract class Base
	{
		/// <summary>
		/// Every subclass implements this by returning its input untouched when isEnabled is off,
		/// and otherwise passing its fields to one of the protected routines below.
		/// </summary>
		public abstract Color Apply( Color _srcColor );
		
		//----------------------------------------------
		// BRIGHTNESS CONTRAST
		
		protected static Color Do_BrightnessContrast( Color _srcColor, float _brightness, float _contrast, float _redCoeff, float _greenCoeff, float _blueCoeff )
		{
			// Brightness first scales the colour by (brightness + 100) / 100, so -100 gives black,
			// 0 leaves it and 100 doubles it. Contrast then scales the distance from a per-channel
			// pivot, given by the three coefficients, by (contrast + 100) / 100.
			Color contrastColor = new Color( _redCoeff, _greenCoeff, _blueCoeff, _srcColor.a );
			
			// Example: r = 0.6, brightness 0, contrast 50, pivot 0.5 gives (0.6 - 0.5) * 1.5 + 0.5
			// = 0.65. Contrast -100 collapses every channel onto its pivot.
			Color fColor = ( ( ( _srcColor * ( ( _brightness + 100f ) * 0.01f ) ) - contrastColor ) * ( ( _contrast + 100f ) * 0.01f ) ) + contrastColor;
			
			// Only RGB is clamped to 0..1; fColor's alpha is discarded and the source alpha is
			// kept.
			return new Color( Mathf.Clamp01( fColor.r ), Mathf.Clamp01( fColor.g ), Mathf.Clamp01( fColor.b ), _srcColor.a );
		}
		
		//----------------------------------------------
		// HUE SATURATION LIGHTNESS
		
		protected static Color Do_HueSaturationLightness( Color _srcColor, float _hue, float _saturation, float _lightness )
		{
			// Hue is negated and converted to radians for the rotation terms below.
			float hue				= _hue * -1f;
			// Saturation is mapped asymmetrically: -100..0 becomes a factor of 0..1 and 0..100
			// becomes 1..3, so -50 gives 0.5 and 50 gives 2.
			float saturation 		= ( _saturation <= 0 ) ? ( _saturation / 100f + 1f ) : ( _saturation / 50f + 1f );
			float lightness			= _lightness * 0.01f;
			
			// Scaling both cosine and sine by the saturation factor folds saturation into the same
			// matrix. At factor 0 both terms vanish, and every row collapses to the 0.299, 0.587,
			// 0.114 luma weights, giving grey.
			float hueCosA 			= saturation * Mathf.Cos( hue * Mathf.PI / 180.0f );
			float hueSinA 			= saturation * Mathf.Sin( hue * Mathf.PI / 180.0f );
			
			Color outputColor 		= Color.clear;
			// Each row is the luma weights plus a cosine and a sine correction. With hue 0 and
			// saturation 0 (factor 1), the red and green rows are exactly identity and the blue
			// row is within 0.001 of it.
			outputColor.r 			= ( 0.299f + 0.701f * hueCosA + 0.168f * hueSinA ) * _srcColor.r + ( 0.587f - 0.587f * hueCosA + 0.330f * hueSinA ) * _srcColor.g + ( 0.114f - 0.114f * hueCosA - 0.497f * hueSinA ) * _srcColor.b;
			outputColor.g 			= ( 0.299f - 0.299f * hueCosA - 0.328f * hueSinA ) * _srcColor.r + ( 0.587f + 0.413f * hueCosA + 0.035f * hueSinA ) * _srcColor.g + ( 0.114f - 0.114f * hueCosA + 0.292f * hueSinA ) * _srcColor.b;
			outputColor.b 			= ( 0.299f - 0.300f * hueCosA + 1.250f * hueSinA ) * _srcColor.r + ( 0.587f - 0.588f * hueCosA - 1.050f * hueSinA ) * _srcColor.g + ( 0.114f + 0.886f * hueCosA - 0.203f * hueSinA ) * _srcColor.b;
			
			// Negative lightness scales toward black, so -25 multiplies by 0.75. Positive
			// lightness moves each channel toward white by that fraction, so 0.5 turns 0.2 into
			// 0.6. Channels are not clamped here and can leave 0..1 after the matrix.
			if ( lightness < 0 )
			{
				lightness 			= 1 + lightness;
				outputColor.r  		*= lightness;
				outputColor.g  		*= lightness;
				outputColor.b  		*= lightness;
			}
			else
			{
				outputColor.r  		= ( 1f - outputColor.r ) * lightness + outputColor.r;
				outputColor.g  		= ( 1f - outputColor.g ) * lightness + outputColor.g;
				outputColor.b  		= ( 1f - outputColor.b ) * lightness + outputColor.b;
			}
			
			// The matrix and lightness steps only write RGB, and outputColor started as
			// Color.clear, so the source alpha has to be copied back.
			outputColor.a 			= _srcColor.a;
			
			return outputColor;
		}
		
		//----------------------------------------------
		// LEVEL
		
		protected static Color Do_Level( Color _srcColor, float _inputMin, float _inputMax, float _inputGamma, float _outputMin, float _outputMax )
		{
			// RGB mode uses one set of levels for all three channels. Limits are on a 0..255 scale
			// and divided by 255, while gamma is passed through unscaled.
			Color inputMin 		= new Color( _inputMin / 255f, _inputMin / 255f, _inputMin / 255f, 1f );
			Color inputMax 		= new Color( _inputMax / 255f, _inputMax / 255f, _inputMax / 255f, 1f );
			Color inputGamma 	= new Color( _inputGamma, _inputGamma, _inputGamma, 1f );
			Color outputMin 	= new Color( _outputMin / 255f, _outputMin / 255f, _outputMin / 255f, 1f );
			Color outputMax 	= new Color( _outputMax / 255f, _outputMax / 255f, _outputMax / 255f, 1f );
			
			return Do_Level( _srcColor, ref inputMin, ref inputMax, ref inputGamma, ref outputMin, ref outputMax );
		}
		
		/// <summary>
		/// Per-channel mode gives each channel its own limits, with the same 0..255 scaling of
		/// limits and unscaled gamma.
		/// </summary>
		protected static Color Do_Level( Color _srcColor, float _inputMinR, float _inputMinG, float _inputMinB, float _inputMaxR, float _inputMaxG, float _inputMaxB, float _inputGammaR, float _inputGammaG, float _inputGammaB, float _outputMinR, float _outputMinG, float _outputMinB, float _outputMaxR, float _outputMaxG, float _outputMaxB )
		{
			Color iMin 				= new Color( _inputMinR / 255f, _inputMinG / 255f, _inputMinB / 255f, 1f );
			Color iMax 				= new Color( _inputMaxR / 255f, _inputMaxG / 255f, _inputMaxB / 255f, 1f );
			Color iGamma 			= new Color( _inputGammaR, _inputGammaG, _inputGammaB, 1f );
			Color oMin 				= new Color( _outputMinR / 255f, _outputMinG / 255f, _outputMinB / 255f, 1f );
			Color oMax 				= new Color( _outputMaxR / 255f, _outputMaxG / 255f, _outputMaxB / 255f, 1f );
			
			return Do_Level( _srcColor, ref iMin, ref iMax, ref iGamma, ref oMin, ref oMax );
		}
		
		//-----------
		
		private static Color Do_Level( Color _srcColor, ref Color _inputMin, ref Color _inputMax, ref Color _inputGamma, ref Color _outputMin, ref Color _outputMax )
		{
			// Shared core of both overloads. Example: channel 0.6, input 51..255, gamma 1, output
			// 0..255 gives (0.6 - 0.2) / 0.8 = 0.5, so the output is 0.5; with gamma 2 it becomes
			// 0.5^0.5, about 0.707.
			Color minColor	 		= _srcColor - _inputMin;
			// Values below the input minimum are floored to 0 before dividing, and values above
			// the input maximum are capped at 1 afterwards. When the maximum exceeds the minimum,
			// the power therefore sees a base in 0..1.
			Color zeroColor 		= new Color( Mathf.Max( minColor.r, 0f ), Mathf.Max( minColor.g, 0f ), Mathf.Max( minColor.b, 0f ), 1f );
			Color inputMinMax 		= _inputMax - _inputMin;
			Color unclampedColor 	= new Color ( zeroColor.r / inputMinMax.r, zeroColor.g / inputMinMax.g, zeroColor.b / inputMinMax.b, 1f );
			Color clampedcolor 		= new Color( Mathf.Min( unclampedColor.r, 1f ), Mathf.Min( unclampedColor.g, 1f ), Mathf.Min( unclampedColor.b, 1f ), 1f );
			// Raising to 1/gamma means gamma above 1 brightens midtones and below 1 darkens them.
			// The 0.1..3 range keeps the exponent between about 0.33 and 10.
			Color inverseGamma 		= new Color( 1f / _inputGamma.r, 1f / _inputGamma.g, 1f / _inputGamma.b, 1f );
			Color pow 				= new Color( Mathf.Pow( clampedcolor.r, inverseGamma.r ), Mathf.Pow( clampedcolor.g, inverseGamma.g ), Mathf.Pow( clampedcolor.b, inverseGamma.b ), 1f );
			// Mathf.Lerp clamps its t to 0..1, and an output minimum above the maximum reverses
			// the ramp. Intermediate colours use alpha 1, so the source alpha is restored here.
			return new Color( Mathf.Lerp( _outputMin.r, _outputMax.r, pow.r ), Mathf.Lerp( _outputMin.g, _outputMax.g, pow.g ), Mathf.Lerp( _outputMin.b, _outputMax.b, pow.b ), _srcColor.a );
		}
		
		//----------------------------------------------
		// COLOR SPACE
			
		protected static Color Do_ColorSpace( Color _srcColor, Adjust_ColorSpace.COLOR_SPACE _colorSpace )
		{
			// Color.linear converts a gamma-space colour to linear and Color.gamma does the
			// reverse; any value other than Linear takes the gamma conversion.
			if( Adjust_ColorSpace.COLOR_SPACE.Linear == _colorSpace )
				return _srcColor.linear;
			else
				return _srcColor.gamma;
		}
		
		//----------------------------------------------
		// COLOR OVERLAY
		
		protected static Color Do_ColorOverlay( Color _activeColor, Color _backgroundColor, Adjust_ColorOverlay.BLEND_MODE _blendMode, float _blendIntensity )
		{
			// The overlay colour is the active layer and the source colour is the background. Each
			// mode builds fColor channel by channel, replaces its alpha with the background alpha,
			// and mixes it from the background by the intensity clamped to 0..1. Intensity 0
			// returns the background and 0.5 lands halfway.
			Color fColor;
			
			switch( _blendMode )
			{
				case Adjust_ColorOverlay.BLEND_MODE.Normal:
					// Normal is the only mode not passed through Saturate, so an overlay colour
					// outside 0..1 is blended as is.
					fColor = _activeColor;
					break;
				
				case Adjust_ColorOverlay.BLEND_MODE.Darken:
					fColor = Saturate( Min( _activeColor, _backgroundColor ) );
					break;
				
				case Adjust_ColorOverlay.BLEND_MODE.Multiply:
					fColor = _activeColor * _backgroundColor;
					break;
				
				case Adjust_ColorOverlay.BLEND_MODE.ColorBurn:
					fColor = Saturate( Color.white - Divide( ( Color.white - _backgroundColor ), _activeColor ) );
					break;
				
				case Adjust_ColorOverlay.BLEND_MODE.LinearBurn:
					fColor = Saturate( _activeColor + _backgroundColor - Color.white );
					break;
				
				case Adjust_ColorOverlay.BLEND_MODE.Lighten:
					fColor = Saturate( Max( _activeColor, _backgroundColor ) );
					break;
				
				case Adjust_ColorOverlay.BLEND_MODE.Screen:
					fColor = Saturate( Color.white - ( ( Color.white - _activeColor ) * ( Color.white - _backgroundColor ) ) );
					break;
				
				case Adjust_ColorOverlay.BLEND_MODE.ColorDodge:
					// An active channel of 1 makes the divisor 0, so a positive background channel
					// gives positive infinity, which Saturate clamps to 1.
					fColor = Saturate( Divide( _backgroundColor, Color.white - _activeColor ) );
					break;
					
				case Adjust_ColorOverlay.BLEND_MODE.LinearDodge:
					fColor = Saturate( _activeColor + _backgroundColor );
					break;
					
				case Adjust_ColorOverlay.BLEND_MODE.Overlay:
					// Overlay chooses per channel by the background. Above 0.5 it takes the
					// screen-style branch, otherwise twice the product, so background 0.25 with
					// active 0.6 gives 2 * 0.25 * 0.6 = 0.3.
					fColor = Saturate( Step( ref _backgroundColor, Color.gray, Color.white - ( ( Color.white - 2 * ( _backgroundColor - Color.gray ) ) ) * ( Color.white - _activeColor ), 2 * _backgroundColor * _activeColor ) );
					break;
				
				case Adjust_ColorOverlay.BLEND_MODE.HardLight:
					// Hard light is the Overlay formula with the two colours swapped, so the
					// active colour picks the branch.
					fColor = Saturate( Step( ref _activeColor, Color.gray, Color.white - ( ( Color.white - 2 * ( _activeColor - Color.gray ) ) ) * ( Color.white - _backgroundColor ), 2 * _activeColor * _backgroundColor ) );
					break;
				
				case Adjust_ColorOverlay.BLEND_MODE.VividLight:
					// Vivid light chooses by the active colour. Above 0.5 it divides the
					// background by twice the active's distance to white; otherwise it subtracts
					// half the background's distance to white divided by the active value.
					fColor = Saturate( Step( ref _activeColor, Color.gray, Divide( _backgroundColor, ( ( Color.white - _activeColor) * 2 ) ), Color.white - Divide( ( ( Color.white - _backgroundColor ) * 0.5f ), _activeColor ) ) );
					break;
				
				case Adjust_ColorOverlay.BLEND_MODE.LinearLight:
					// Example: active 0.75 and background 0.25 take the first branch, giving 0.25
					// + 1.5 - 1 = 0.75.
					fColor = Saturate( Step( ref _activeColor, Color.gray, ( _backgroundColor + 2 * _activeColor - Color.white ), ( _backgroundColor + 2 * ( _activeColor - Color.gray ) ) ) );
					break;
				
				case Adjust_ColorOverlay.BLEND_MODE.PinLight:
					// Pin light keeps the background within a band set by the active colour. Above
					// 0.5 the result is at least 2 * (active - 0.5); otherwise it is at most 2 *
					// active.
					fColor = Saturate( Step( ref _activeColor, Color.gray, Max( _backgroundColor, 2 * ( _activeColor - Color.gray ) ), Min( _backgroundColor, 2 * _activeColor ) ) ) ;								
					break;
				
				case Adjust_ColorOverlay.BLEND_MODE.HardMix:
					// Each channel's average is rounded, so an average above 0.5 becomes 1 and one
					// below 0.5 becomes 0.
					fColor = Saturate( Round( 0.5f * ( _activeColor + _backgroundColor ) ) );
					break;
				
				case Adjust_ColorOverlay.BLEND_MODE.Difference:
					fColor = Saturate( Abs( _activeColor - _backgroundColor ) );
					break;
				
				case Adjust_ColorOverlay.BLEND_MODE.Exclusion:
					// Centred on grey: two channels at 1 give 0.5 - 2 * 0.25 = 0, while 1 against
					// 0 gives 1.
					fColor = Saturate( Color.gray - 2 * ( _activeColor - Color.gray ) * ( _backgroundColor - Color.gray ) );
					break;
				
				case Adjust_ColorOverlay.BLEND_MODE.Subtract:
					fColor = Saturate( _backgroundColor - _activeColor );
					break;
					
				case Adjust_ColorOverlay.BLEND_MODE.Divide:
					fColor = Saturate( Divide( _backgroundColor, _activeColor ) );
					break;
				
				default:
					// Only a value outside the named enum members reaches here. The background is
					// returned directly, skipping the alpha copy and the intensity blend.
					return _backgroundColor;
			}
			
			// Step, Round and Abs build colours with alpha 1, and Normal carries the overlay's
			// alpha, so the background alpha is set before blending.
			fColor.a = _backgroundColor.a;
			
			return Color.Lerp( _backgroundColor, fColor, Mathf.Clamp01( _blendIntensity ) );
		}
		
		//-----------
		
		private static Color Divide( Color _c1, Color _c2 )
		{
			// Per-channel division whose alpha comes from the first argument.
			return new Color( _c1.r / _c2.r, _c1.g / _c2.g, _c1.b / _c2.b, _c1.a );
		}
		
		/// <summary>
		/// Channel-wise select: each channel comes from _c1 where the source is strictly above the
		/// threshold, and from _c2 otherwise. Alpha is 1 and the source is only read.
		/// </summary>
		private static Color Step( ref Color _sourceColor, Color _step, Color _c1, Color _c2 )
		{
			return new Color( _sourceColor.r > _step.r ? _c1.r : _c2.r, _sourceColor.g > _step.g ? _c1.g : _c2.g, _sourceColor.b > _step.b ? _c1.b : _c2.b );
		}
		
		/// <summary>
		/// Round and Abs act on RGB and set alpha to 1, which Do_ColorOverlay overwrites
		/// afterwards.
		/// </summary>
		private static Color Round( Color _sourceColor )
		{
			return new Color( Mathf.Round( _sourceColor.r ), Mathf.Round( _sourceColor.g ), Mathf.Round( _sourceColor.b ) );
		}
		
		private static Color Abs( Color _sourceColor )
		{
			return new Color( Mathf.Abs( _sourceColor.r ), Mathf.Abs( _sourceColor.g ), Mathf.Abs( _sourceColor.b ) );
		}
		
		/// <summary>
		/// Min and Max keep the first argument's alpha.
		/// </summary>
		private static Color Min( Color _c1, Color _c2 )	
		{
			return new Color( Mathf.Min( _c1.r, _c2.r ), Mathf.Min( _c1.g, _c2.g ), Mathf.Min( _c1.b, _c2.b ), _c1.a );
		}
		
		private static Color Max( Color _c1, Color _c2 )	
		{
			return new Color( Mathf.Max( _c1.r, _c2.r ), Mathf.Max( _c1.g, _c2.g ), Mathf.Max( _c1.b, _c2.b ), _c1.a );
		}
		
		/// <summary>
		/// Unlike the other helpers, this also clamps alpha.
		/// </summary>
		private static Color Saturate( Color _srcColor )
		{
			return new Color( Mathf.Clamp01( _srcColor.r ), Mathf.Clamp01( _srcColor.g ), Mathf.Clamp01( _srcColor.b ), Mathf.Clamp01( _srcColor.a ) );
		}
		
		//----------------------------------------------
		// INVERT
		
		protected static Color Do_Invert( Color _srcColor, bool _invertR, bool _invertG, bool _invertB )
		{
			// Each flagged channel becomes 1 - x, so 0.2 turns into 0.8; alpha is never touched.
			Color outputColor 		= _srcColor;
			
			if( _invertR )
				outputColor.r  		= 1.0f - outputColor.r;
				
			if( _invertG )
				outputColor.g  		= 1.0f - outputColor.g;
				
			if( _invertB )
				outputColor.b  		= 1.0f - outputColor.b;
			
			return outputColor;
		}
		
		//----------------------------------------------
		// ALPHA
		
		protected static Color Do_Alpha( Color _srcColor, bool _invert, float _power, float _offset, float _strength )
		{
			// Steps run in this order: invert, then power, then scale by strength with a clamp,
			// then add the offset with a second clamp. Example: alpha 0.5, power 2, strength 2,
			// offset 0.3 gives 0.25, 0.5, then 0.8.
			float alpha 			= _srcColor.a;
			
			if ( _invert ) 		alpha = 1.0f - alpha;
			
			alpha 					= Mathf.Pow( alpha, _power );
			alpha					= Mathf.Clamp01( alpha * _strength );
			alpha					= Mathf.Clamp01( alpha + _offset );
			
			return new Color( _srcColor.r, _srcColor.g, _srcColor.b, alpha );
		}
	}
	
			
	//--------------------------------------------------------------------------------------------------------------
	// COLOR SPACE
	
	[System.Serializable]
	public class Adjust_ColorSpace : Base
	{
		public enum COLOR_SPACE
		{ Gamma, Linear };
	
		public bool 				isEnabled									= false;
		public COLOR_SPACE 			colorSpace									= COLOR_SPACE.Gamma;
		
		/// <summary>
		/// The parameterless constructor runs Reset after the field initialisers, so Reset's values
		/// are the effective defaults in every Adjust_ class.
		/// </summary>
		public				Adjust_ColorSpace()
		{
			Reset();
		}
		
		public 				Adjust_ColorSpace( Adjust_ColorSpace _right )
		{
			isEnabled			= _right.isEnabled;
			colorSpace			= _right.colorSpace;
		}
		
		/// <summary>
		/// A disabled adjustment returns the colour unchanged, so it can stay in a chain without
		/// effect.
		/// </summary>
		public override Color Apply( Color _srcColor )
		{
			if( isEnabled )
				return Do_ColorSpace( _srcColor, colorSpace );
			else
				return _srcColor;
		}
		
		public void Reset()
		{
			isEnabled					= false;
			colorSpace					= COLOR_SPACE.Gamma;
		}
	}
	
		
	//--------------------------------------------------------------------------------------------------------------
	// LEVELS
	
	[System.Serializable]
	public class Adjust_Levels : Base
	{
		/// <summary>
		/// RGB selects the shared set of levels. R, G and B all select the per-channel sets, which
		/// are applied to all three channels together.
		/// </summary>
		public enum CHANNEL
		{ RGB, R, G, B };
		
		public bool 		isEnabled											= false;
		public CHANNEL 		channel												= CHANNEL.RGB;
			
		public float 		inputMin											= 0f;	public float outputMin 		= 0f;
		public float 		inputMinR											= 0f;	public float outputMinR 		= 0f;
		public float 		inputMinG											= 0f;	public float outputMinG 		= 0f;
		public float 		inputMinB											= 0f;	public float outputMinB 		= 0f;
		
		/// <summary>
		/// Range only limits the inspector slider. The copy constructor clamps the gammas to 0.1..3
		/// but copies minimums and maximums unchanged.
		/// </summary>
		public float 		inputMax											= 255f;	[Range( 0.1f, 3f )]public float inputGamma = 1f;	public float outputMax 		= 255f;
		public float 		inputMaxR											= 255f;	[Range( 0.1f, 3f )]public float inputGammaR = 1f;	public float outputMaxR 		= 255f;
		public float 		inputMaxG											= 255f;	[Range( 0.1f, 3f )]public float inputGammaG = 1f;	public float outputMaxG 		= 255f;
		public float 		inputMaxB											= 255f;	[Range( 0.1f, 3f )]public float inputGammaB = 1f;	public float outputMaxB 		= 255f;
		
		public				Adjust_Levels()
		{
			Reset();
		}
		
		public 				Adjust_Levels( Adjust_Levels _right )
		{
			isEnabled				= _right.isEnabled;
			channel					= _right.channel;
			
			inputMin				= _right.inputMin;			inputMax				= _right.inputMax;			inputGamma				= Mathf.Clamp( _right.inputGamma,	0.1f, 3f );			outputMin				= _right.outputMin;			outputMax					= _right.outputMax;
			inputMinR				= _right.inputMinR;			inputMaxR				= _right.inputMaxR;			inputGammaR				= Mathf.Clamp( _right.inputGammaR,	0.1f, 3f );			outputMinR				= _right.outputMinR;		outputMaxR					= _right.outputMaxR;
			inputMinG				= _right.inputMinG;			inputMaxG				= _right.inputMaxG;			inputGammaG				= Mathf.Clamp( _right.inputGammaG,	0.1f, 3f );			outputMinG				= _right.outputMinG;		outputMaxG					= _right.outputMaxG;
			inputMinB				= _right.inputMinB;			inputMaxB				= _right.inputMaxB;			inputGammaB				= Mathf.Clamp( _right.inputGammaB,	0.1f, 3f );			outputMinB				= _right.outputMinB;		outputMaxB					= _right.outputMaxB;
		}
		
		public override Color Apply( Color _srcColor )
		{
			if( isEnabled )
			{
				// Any channel other than RGB passes all fifteen per-channel values, so choosing R
				// still adjusts G and B with their own settings.
				if( channel == CHANNEL.RGB )
					return Do_Level( _srcColor, inputMin, inputMax, inputGamma, outputMin, outputMax );
				else
					return Do_Level( _srcColor, inputMinR, inputMinG, inputMinB, inputMaxR, inputMaxG, inputMaxB, inputGammaR, inputGammaG, inputGammaB, outputMinR, outputMinG, outputMinB, outputMaxR, outputMaxG, outputMaxB );
			}
			else
				return _srcColor;
		}
		
		public void Reset()
		{
			isEnabled					= false;
			channel						= CHANNEL.RGB;
			
			inputMin					= 0f;			inputMax					= 255f;			inputGamma					= 1f;
			outputMin					= 0f;			outputMax					= 255f;
			
			inputMinR					= 0f;			inputMaxR					= 255f;			inputGammaR					= 1f;
			outputMinR					= 0f;			outputMaxR					= 255f;
			
			inputMinG					= 0f;			inputMaxG					= 255f;			inputGammaG					= 1f;
			outputMinG					= 0f;			outputMaxG					= 255f;
			
			inputMinB					= 0f;			inputMaxB					= 255f;			inputGammaB					= 1f;
			outputMinB					= 0f;			outputMaxB					= 255f;
		}
	}
	
			
	//--------------------------------------------------------------------------------------------------------------
	// HUE SATURATION LIGHTNESS
	
	[System.Serializable]
	public class Adjust_HueSaturationLightness : Base
	{
		public		bool 				isEnabled								= false;	
		/// <summary>
		/// Hue is in degrees, while saturation and lightness are percentages; the copy constructor
		/// clamps them to these same ranges.
		/// </summary>
		[Range( -180, 180 )]public float hue									= 0f;
		[Range( -100, 100 )]public float saturation								= 0f;
		[Range( -100, 100 )]public float lightness								= 0f;
		
		public				Adjust_HueSaturationLightness()
		{
			Reset();
		}
		
		public 				Adjust_HueSaturationLightness( Adjust_HueSaturationLightness _right )
		{
			isEnabled					= _right.isEnabled;
			
			hue							= Mathf.Clamp( _right.hue, -180f, 180f );
			saturation					= Mathf.Clamp( _right.saturation, -100f, 100f );
			lightness					= Mathf.Clamp( _right.lightness, -100f, 100f );
		}
		
		public override Color Apply( Color _srcColor )
		{
			if( isEnabled )
				return Do_HueSaturationLightness( _srcColor, hue, saturation, lightness );
			else
				return _srcColor;
		}
		
		public void Reset()
		{
			isEnabled					= false;
			hue							= 0f;
			saturation					= 0f;
			lightness					= 0f;
		}
	}
	
	//--------------------------------------------------------------------------------------------------------------
	// BRIGHTNESS CONTRAST
	
	[System.Serializable]
	public class Adjust_BrightnessContrast : Base
	{
		public		bool 				isEnabled								= false;
		[Range( -100, 100 )]public float brightness								= 0f;
		[Range( -100, 100 )]public float contrast								= 0f;
		/// <summary>
		/// Contrast pivots per channel; the 0.5 defaults pivot on mid-grey.
		/// </summary>
		[Range( 0, 1 )]public float redCoeff									= 0.5f;
		[Range( 0, 1 )]public float greenCoeff									= 0.5f;
		[Range( 0, 1 )]public float blueCoeff									= 0.5f;
		
		public				Adjust_BrightnessContrast()
		{
			Reset();
		}
		
		public 				Adjust_BrightnessContrast( Adjust_BrightnessContrast _right )
		{
			isEnabled					= _right.isEnabled;
			
			brightness					= Mathf.Clamp( _right.brightness, -100f, 100f );
			contrast					= Mathf.Clamp( _right.contrast, -100f, 100f );
			redCoeff					= Mathf.Clamp01( _right.redCoeff );
			greenCoeff					= Mathf.Clamp01( _right.greenCoeff );
			blueCoeff					= Mathf.Clamp01( _right.blueCoeff );
		}
		
		public override Color Apply( Color _srcColor )
		{
			if( isEnabled )
				return Do_BrightnessContrast( _srcColor, brightness, contrast, redCoeff, greenCoeff, blueCoeff );
			else
				return _srcColor;
		}
		
		public void Reset()
		{
			isEnabled					= false;
			brightness					= 0f;
			contrast					= 0f;
			redCoeff					= 0.5f;
			greenCoeff					= 0.5f;
			blueCoeff					= 0.5f;
		}
	}
	
		
	//--------------------------------------------------------------------------------------------------------------
	// COLOR OVERLAY
	
	[System.Serializable]
	public class Adjust_ColorOverlay : Base
	{
		public enum BLEND_MODE
		{ Normal, Darken, Multiply, ColorBurn, LinearBurn, Lighten, Screen, ColorDodge, LinearDodge, Overlay, HardLight, VividLight, LinearLight, PinLight, HardMix, Difference, Exclusion, Subtract, Divide };
	
		public bool 				isEnabled									= false;
		public BLEND_MODE 			blendMode									= BLEND_MODE.Normal;
		/// <summary>
		/// The overlay's alpha never reaches the result, because Do_ColorOverlay keeps the
		/// background alpha.
		/// </summary>
		public Color				color;
		
		/// <summary>
		/// This has no initialiser; Reset sets it to 1 from the constructor.
		/// </summary>
		[Range( 0, 1 )]public float blendIntensity;
		
		public				Adjust_ColorOverlay()
		{
			Reset();
		}
		
		public 				Adjust_ColorOverlay( Adjust_ColorOverlay _right )
		{
			isEnabled					= _right.isEnabled;
			blendMode					= _right.blendMode;
			
			color 						= _right.color;
			
			blendIntensity 				= Mathf.Clamp01( _right.blendIntensity );
		}
		
		public override Color Apply( Color _srcColor )
		{
			if( isEnabled )
				return Do_ColorOverlay( color, _srcColor, blendMode, blendIntensity );
			else
				return _srcColor;
		}
		
		public void Reset()
		{
			isEnabled					= false;
			blendMode					= BLEND_MODE.Normal;
			
			// With these defaults, enabling the adjustment replaces the colour with red while
			// keeping the source alpha.
			color 						= Color.red;
			blendIntensity				= 1f;
		}
	}
	
		
	//--------------------------------------------------------------------------------------------------------------
	// INVERT
	
	[System.Serializable]
	public class Adjust_Invert : Base
	{
		public bool 				isEnabled									= false;
		public bool					invertR;
		public bool					invertG;
		public bool					invertB;
		
		public				Adjust_Invert()
		{
			Reset();
		}
		
		public 				Adjust_Invert( Adjust_Invert _right )
		{
			isEnabled					= _right.isEnabled;
			invertR						= _right.invertR;
			invertG						= _right.invertG;
			invertB						= _right.invertB;
		}
		
		public override Color Apply( Color _srcColor )
		{
			if( isEnabled )
				return Do_Invert( _srcColor, invertR, invertG, invertB );
			else
				return _srcColor;
		}
		
		public void Reset()
		{
			isEnabled					= false;
			// All three channels default to inverted, so enabling after a reset inverts the full
			// colour.
			invertR						= true;
			invertG						= true;
			invertB						= true;
		}
	}
	
	
	//--------------------------------------------------------------------------------------------------------------
	// ALPHA
	
	[System.Serializable]
	public class Adjust_Alpha : Base
	{
		public bool 				isEnabled									= false;
		public bool					invert										= false;
		/// <summary>
		/// Power and strength have no initialisers. Reset sets both to 1, which with offset 0 and
		/// no invert leaves an alpha in 0..1 unchanged.
		/// </summary>
		public float				power;
		[Range( -1, 1 )]public float offset										= 0f;
		public float 				strength;
		
		public				Adjust_Alpha()
		{
			Reset();
		}
		
		public 				Adjust_Alpha( Adjust_Alpha _right )
		{
			isEnabled					= _right.isEnabled;
			invert						= _right.invert;
			// Offset is clamped to its -1..1 range and a negative strength becomes 0.
			power						= _right.power;
			offset						= Mathf.Clamp( _right.offset, -1f, 1f );
			strength					= _right.strength;
			
			if( strength < 0.0f ) 		strength = 0.0f;
		}
		
		public override Color Apply( Color _srcColor )
		{
			if( isEnabled )
				return Do_Alpha( _srcColor, invert, power, offset, strength );
			else
				return _srcColor;
		}
		
		public void Reset()
		{
			isEnabled					= false;
			
			invert						= false;
			power						= 1f;
			offset						= 0f;
			strength					= 1f;
		}
	}
}
