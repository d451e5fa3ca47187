/*
 * Checks that a scenario, including a nested spawn flow and its list fields, survives serializing
 * and deserializing with the simulation MessagePack options.
 */
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Scenarios;
using AtcTrainer.Contracts.Simulation;
using MessagePack;

namespace AtcTrainer.Web.Client.Tests;

public class ContractsTests
{
    [Fact]
    public void A_scenario_survives_the_simulation_message_pack_round_trip()
    {
        var flow = new SpawnFlowDto(Guid.NewGuid(), Guid.NewGuid(), "ARTIP 1A", "Arrivals", FlowType.Arrival, 120, 4, 1);
        var scenario = new ScenarioDto(Guid.NewGuid(), Guid.NewGuid(), "Amsterdam TMA", "Evening", 45, 7, OwnershipType.User,
            null, false, true, false, true, [Guid.NewGuid()], ["A320"], [], [], [], [], [flow], [], false, false, "3");

        var bytes = MessagePackSerializer.Serialize(scenario, SimulationMessagePack.Options);
        var back = MessagePackSerializer.Deserialize<ScenarioDto>(bytes, SimulationMessagePack.Options);

        // The scalar fields are compared together as one tuple.
        Assert.Equal((scenario.Id, scenario.Name, scenario.Seed, scenario.CanPublish, scenario.Version), (back.Id, back.Name, back.Seed, back.CanPublish, back.Version));
        // The nested flow must come back equal and be the only one.
        Assert.Equal(flow, Assert.Single(back.SpawnFlows));
        Assert.Equal(["A320"], back.AircraftTypeCodes);
        // Serializing the result again must give identical bytes, so no field is lost or changed
        // in the round trip.
        Assert.Equal(bytes, MessagePackSerializer.Serialize(back, SimulationMessagePack.Options));
    }
}
