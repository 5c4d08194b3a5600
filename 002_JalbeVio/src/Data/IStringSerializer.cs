namespace JalbeVio.Data
{
  //
  // Classe qui sait sauvegarder ses donnees
  //
  public interface IStringSerializer
  {
    //
    // Sauvegarde les donnees dans une chaine
    //
    string SerializeS();

    //
    // Charge les donnees a partir d'une chaine.
    //
    void UnSerializeS(string buffer, ref int idx);
  }
}
