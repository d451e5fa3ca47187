/*
 * Request body carrying one flag that turns auto-admit on or off.
 */
using System.ComponentModel.DataAnnotations;

namespace AtcTrainer.Contracts.Me;

public record SetAutoAdmitRequest([Required] bool AutoAdmit);
