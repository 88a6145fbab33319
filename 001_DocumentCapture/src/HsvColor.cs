/*
 * Converts colors between RGB (0 to 255 per channel) and HSV, with hue in degrees and saturation
 * and brightness as fractions from 0 to 1. FromRgb builds a value and ToRgb turns it back into
 * integer channels. Only hue and brightness are exposed as properties, so saturation is set only
 * by FromRgb.
 */
using System;

namespace DocumentCapture {
	// struct HsvColor
	internal struct HsvColor {

		// RGBからHSVを生成
		public static HsvColor FromRgb( int red, int green, int blue ) {

			float r = red / 255F;
			float g = green / 255F;
			float b = blue / 255F;

			// 最大値と最小値
			float max = Math.Max( r, Math.Max( g, b ) );
			float min = Math.Min( r, Math.Min( g, b ) );

			float v = max;
			float s;
			float h;
			// All channels equal means gray with no hue; setting hue and saturation to 0 also
			// avoids dividing by zero.
			if( max == min ) {
				h = 0.0F;
				s = 0.0F;
			}
			else {
				float bunbo = max - min;
				if( max == r ) {
					h = ( g - b ) / bunbo;
				}
				else if( max == g ) {
					h = ( b - r ) / bunbo + 2.0F;
				}
				else {
					h = ( r - g ) / bunbo + 4.0F;
				}
				// Example: r=1, g=0, b=0.5 gives max r, bunbo 1, h=(0-0.5)/1=-0.5, then ×60=-30,
				// wrapped to 330.
				h *= 60.0F;
				if( h < 0.0F ) {
					h += 360.0F;
				}

				s = bunbo / max;
			}

			HsvColor color;
			color.hue = h;
			color.saturation = s;
			color.brightness = v;
			return color;
		}

		// プロパティ
		public float Hue {
			get {
				return hue;
			}
			set {
				hue = value;
			}
		}

		public float Brightness {
			get {
				return brightness;
			}
			set {
				brightness = value;
			}
		}
		
		
		// RGBに変換
		public void ToRgb( out int red, out int green, out int blue ) {

			float v = brightness;
			float s = saturation;

			float r;
			float g;
			float b;
			if( s == 0.0F ) {
				r = v;
				g = v;
				b = v;
			}
			else {
				// 角度
				float angle = hue / 60.0F;
				// Picks one of six 60-degree sectors; a hue at or above 360, or negative, reaches
				// the default branch and throws.
				int angleBase = (int)Math.Floor( angle );
				float angleRemain = angle - angleBase;

				// 変数
				float p = v * ( 1.0f - s );
				float q;
				if( ( angleBase % 2 ) == 0 ) {
					q = v * ( 1.0F - ( 1.0F - angleRemain ) * s );
				}
				else {
					q = v * ( 1.0F - ( angleRemain ) * s );
				}

				switch( angleBase ) {
					case 0:
						r = v;
						g = q;
						b = p;
						break;
					case 1:
						r = q;
						g = v;
						b = p;
						break;
					case 2:
						r = p;
						g = v;
						b = q;
						break;
					case 3:
						r = p;
						g = q;
						b = v;
						break;
					case 4:
						r = q;
						g = p;
						b = v;
						break;
					case 5:
						r = v;
						g = p;
						b = q;
						break;
					default:
						throw new ArgumentException( "Invlalid hue value" );
				}
			}

			// The cast truncates rather than rounds, so a result can come out one below the input
			// channel.
			red = (int)( 255.0F * r );
			green = (int)( 255.0F * g );
			blue = (int)( 255.0F * b );
		}


		private float hue;
		private float saturation;
		private float brightness;
	}
}
