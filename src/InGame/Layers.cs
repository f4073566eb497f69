/*
 * Draw layers for in-game objects, numbered from Background (0) up to Above (7).
 */
namespace stenciL.InGame
{
    public enum Layer
    {
        Background = 0,
        Under = 1, 
        Scenery = 2,        
        Entities = 3,
        Level = 4,
        UnderGears = 5,
        Gears = 6,
        Above = 7,
    }
}
