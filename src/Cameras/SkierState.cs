/*
 * Base for skier states that keeps the physics context and weather given at construction, with
 * empty virtual Enter, Exit, Update and Stop hooks for subclasses.
 */
using UnityEngine;

namespace Cameras
{
	public class SkierState
	{
		public SkierState(SkierPhysic physic, Magic.Game.Common.User.Weather weatherInfo)
		{
			this.context = physic;
			this.weather = weatherInfo;
		}

		public virtual void Enter()
		{
		}

		public virtual void Exit()
		{
		}

		public virtual void Update(bool triggerFlagSound)
		{
		}

		/// <summary>
		/// Stops the effects for good.
		/// </summary>
		public virtual void Stop()
		{
		}

		protected SkierPhysic context;

		protected Magic.Game.Common.User.Weather weather;
	}
}
