/*
 * Request body setting the PreferOrganizationMode flag, one of the inputs to
 * MeDto.InOrganizationWorkspace.
 */
using System.ComponentModel.DataAnnotations;

namespace AtcTrainer.Contracts.Me;

public record SetModeRequest([Required] bool PreferOrganizationMode);
