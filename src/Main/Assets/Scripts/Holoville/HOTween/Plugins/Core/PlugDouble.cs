using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;
namespace Holoville.HOTween.Plugins.Core
{
	/// <summary>
	/// Handles type <u>double</u>.
	/// </summary>
	public class PlugDouble : ABSTweenPlugin
	{
		double typedStartVal, typedEndVal, changeVal;

		/// <summary>
		/// [INTERNAL] Used automatically through HOTween's static shortcuts.
		/// Creates a new PlugDouble with the given parameters.
		/// 
		/// </summary>
		/// <param name="p_endVal">
		/// The end value to reach.
		/// 
		/// </param>
		public PlugDouble ( double p_endVal ) : base( p_endVal, false ) {}
		
		/// <summary>
		/// [INTERNAL] Used automatically through HOTween's static shortcuts.
		/// Creates a new PlugDouble with the given parameters.
		/// 
		/// </summary>
		/// <param name="p_endVal">
		/// The end value to reach.
		/// 
		/// </param>
		/// <param name="p_easeType">
		/// The ease type..
		/// 
		/// </param>
		public PlugDouble ( double p_endVal, EaseType p_easeType ) : base( p_endVal, p_easeType, false ) {}
		
		/// <summary>
		/// [INTERNAL] Used automatically through HOTween's static shortcuts.
		/// Creates a new PlugDouble with the given parameters.
		/// 
		/// </summary>
		/// <param name="p_endVal">
		/// The end value to reach.
		/// 
		/// </param>
		/// <param name="p_isRelative">
		/// If TRUE sets the tween as relative.
		/// 
		/// </param>
		public PlugDouble ( double p_endVal, bool p_isRelative ) : base( p_endVal, p_isRelative ) {}
		
		/// <summary>
		/// [INTERNAL] Used automatically through HOTween's static shortcuts.
		/// Creates a new PlugDouble with the given parameters.
		/// 
		/// </summary>
		/// <param name="p_endVal">
		/// The end value to reach.
		/// 
		/// </param>
		/// <param name="p_easeType">
		/// The ease type..
		/// 
		/// </param>
		/// <param name="p_isRelative">
		/// If TRUE sets the tween as relative.
		/// 
		/// </param>
		public PlugDouble ( double p_endVal, EaseType p_easeType, bool p_isRelative ) : base( p_endVal, p_easeType, p_isRelative ) {}
		
		/// <summary>
		/// [INTERNAL] Used automatically through HOTween's static shortcuts.
		/// Creates a new PlugDouble with the given parameters.
		/// 
		/// </summary>
		/// <param name="p_endVal">
		/// The end value to reach.
		/// 
		/// </param>
		/// <param name="p_easeAnimCurve">
		/// The AnimationCurve to evaluate for easing.
		/// 
		/// </param>
		/// <param name="p_isRelative">
		/// If TRUE sets the tween as relative.
		/// 
		/// </param>
		public PlugDouble ( double p_endVal, AnimationCurve p_easeAnimCurve, bool p_isRelative ) : base( p_endVal, p_easeAnimCurve, p_isRelative ) {}
		
		internal new static System.Type[] validPropTypes = new System.Type[] { typeof( double ), typeof( int ) };
		
		internal new static System.Type[] validValueTypes = new System.Type[] { typeof( double ) };
		
		protected override object startVal {
			get { return _startVal; }
			set {
				if ( tweenObj.isFrom && isRelative ) {
					_startVal = typedStartVal = typedEndVal + System.Convert.ToDouble( value );
				} else {
					_startVal = typedStartVal = System.Convert.ToDouble( value );
				}
			}
		}
		protected override object endVal {
			get { return _endVal; }
			set {
				_endVal = typedEndVal = System.Convert.ToDouble( value );
			}
		}
		
		/// <summary>
		/// [INTERNAL] USED BY HOTPLUGINS INSPECTORS - DON'T USE IT ELSEWHERE.
		/// Gets the duration of the tween based on the current values,
		/// but calculated at the given <u>p_speed</u>.
		/// </summary>
		/// <param name="p_speed">
		/// The reference speed (in units per second).
		/// </param>
		protected override float GetSpeedBasedDuration( float p_speed )
		{
			float ret = ( float )changeVal / p_speed;
			if ( ret < 0 ) ret = -ret;
			return ret;
		}
		
		protected override void SetChangeVal()
		{
			if ( isRelative && !tweenObj.isFrom ) {
				changeVal = typedEndVal;
			} else {
				changeVal = ( typedEndVal - typedStartVal );
			}
		}
		
		protected override void SetIncremental( int p_diffIncr )
		{
			typedStartVal += changeVal * p_diffIncr;
		}
		
		protected override void SetIncrementalRestart()
		{
			double prevStartVal = typedStartVal;
			startVal = GetValue();
			double diffSV = typedStartVal - prevStartVal;
			typedEndVal = typedStartVal + diffSV;
		}
		
		protected override void DoUpdate( float p_totElapsed )
		{
			SetValue( ( double )
				ease( p_totElapsed, ( float )typedStartVal,
				     ( float )changeVal, _duration, tweenObj.easeOvershootOrAmplitude, tweenObj.easePeriod )
				);
		}
	}
}
