/*
 * Wraps a level Block built from a vector path, with stroke and shadow settings chosen by layer,
 * and a physics body only on the Level layer.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NuclearWinter.Animation;
using NuclearWinter.GameFlow;
using stenciL.InGame.GameModes;
using VectorLevel;
using VectorLevel.Entities;
using VectorLevel.LevelPack;
using Path = VectorLevel.Entities.Path;

namespace stenciL.InGame
{
    public class StaticBlock
    {
        public Block Block { get; private set; }
        
		private GameInstance mGameInstance;
        
		private Layer mLayer;

        public StaticBlock(GameInstance _gameInstance, Path _path, Layer _layer)
        {
			mGameInstance = _gameInstance;
			
			// Override default values
			if(_layer == Layer.Level || _layer == Layer.Gears)
			{
				_path.StrokeWidth = 60;
			}
			if(_layer == Layer.Gears)
			{
				_path.StrokeColor = Color.White;
			}

			Block = new Block(_path);
			mLayer = _layer;
			
            // Only the Level layer collides; Gears and Background blocks are drawn but have no
            // body.
            if(_layer == Layer.Level)
			{
                CreateBody();
			}
			
			InitRender();
		}

		public void InitRender()
		{
			float fShadowHeight = 5;
			// Gears and Background cast a shorter shadow, 3 instead of 5.
			if(mLayer == Layer.Gears ||
			   mLayer == Layer.Background)
			{
				fShadowHeight = 3;
			}
            Block.InitRender(mGameInstance.Game.GraphicsDevice, 0, fShadowHeight);
		}

        public void CreateBody()
		{
            Block.CreateBody(mGameInstance.Physics, GameInstance.PhysicsRatio, 1f, 0);
		}

        public void DrawFill()
        {
			// Skips drawing when the fill is fully transparent, alpha 0.
			if(Block.Path.FillColor.A != 0)
			{
                Block.DrawFill();
			}
        }
		
        public void DrawStroke()
        {
			if(Block.Path.StrokeColor.A != 0)
			{
                Block.DrawStroke();
			}
        }

        public void DrawShadow(Light _light)
        {
            Block.DrawShadow(_light);
        }
	}
}
