namespace VAEvrato.Data
{
  /// <summary>
  /// Evrato serial and material number of a sensor, as ModbusEvrato reads and writes them.
  /// </summary>
  public class EvratoData
  {
    public uint Serial { get; set; }
    public string MaterialNo { get; set; }
  }
}
