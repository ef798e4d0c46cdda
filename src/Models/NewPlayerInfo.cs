/// <summary>
/// Class containing informations for a new player
/// </summary>
public class NewPlayerInfo
{
  public string _name;
  public string _id;

  /// <summary>
  /// Stores both values as given; neither name nor id is checked.
  /// </summary>
  public NewPlayerInfo(string name, string id)
  {
    _name = name;
    _id = id;
  }
}
