/*
 * Controller that sets the controlled object's speed to zero each time Control runs.
 */
using Microsoft.Xna.Framework;
using XNAEngine;
using XNAEngine.XNAObjects;
using XNAEngine.XNAScene;

namespace GameLogic
{
	public class Inhibitor : IController
	{
		public void Control(ControllableObject obj)
		{
			obj.SetSpeed(0);	// Inhibits speed to 0
		}
	}
}
