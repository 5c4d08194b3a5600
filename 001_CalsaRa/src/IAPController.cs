using System;

using JalbeVio;
using static JalbeVio.IAPManager;

/// <summary>
/// The objects sold with real money.
/// </summary>
// ReSharper disable once InconsistentNaming
public class IAPController : XKObject, IController
{
  public string[] Consumables
  {
    get { return Enum.GetNames(typeof(EConsumable)); }
  }

  public string[] NonConsumables
  {
    get { return null; }
  }
}

/* EOF */
