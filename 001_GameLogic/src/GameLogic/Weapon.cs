namespace GameLogic {
  /// <summary>
  /// base class for anything capable of producing  a projectile 
  /// </summary>
  public abstract class Weapon : MessageableObject


  {
    protected Weapon() {

    }    


  }
}
