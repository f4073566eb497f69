/*
 * Holds one player's controls for a frame as a plain value: digital flags for steering, rotation,
 * jump, charge, link, dash, suicide and the anti-gravity cheat, plus the analog Move amount.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NuclearWinter;
using stenciL.InGame.GameObjects;
namespace stenciL.InGame
{
	public struct PlayerInputState
	{
		public bool Left, Right;
		public float Move;
		public bool Brake;
		public bool RotateCCW, RotateCW;
		public bool Jump;
		public bool Charge;
		public bool Link, Dash, Suicide, AntiGravityCheat;
		
		/// <summary>
		/// Sets every field in the same order as the parameters, so callers must pass them in this
		/// order.
		/// </summary>
		public PlayerInputState(bool _bLeft, bool _bRight, float _fMove, bool _bBrake, bool _bRotateCCW, bool _bRotateCW, bool _bJump, bool _bCharge, bool _bLink, bool _bDash, bool _bSuicide, bool _bAntiGravityCheat)
		{
			Left = _bLeft;
			Right = _bRight;
			Move = _fMove;
			Brake = _bBrake;
			RotateCCW = _bRotateCCW;
			RotateCW = _bRotateCW;
			Jump = _bJump;
			Charge = _bCharge;
			Link = _bLink;
			Dash = _bDash;
			Suicide = _bSuicide;
			AntiGravityCheat = _bAntiGravityCheat;
		}
	}
}
