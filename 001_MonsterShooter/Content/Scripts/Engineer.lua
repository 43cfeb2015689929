-- Engineer: walks to the closest energy cell with a free place (SearchRadius1) and turns it
-- into crystals with its tool when within SearchRadius2.
local node = this
node:SetupCollisionBox(node.EntitySettings.MaxScale, Vector3.Zero)

function Initialize()
	local search = FSMState("Search")
	local harvest = FSMState("Harvest")
	local dead = FSMState("Dead")

	local die = FSMTransition(dead)
	die.Conditions:Add(ConditionNotAlive(node))
	die.Actions:Add(ActionStopMovement(node))
	die.Actions:Add(ActionBindToCrystal(node, false))

	search.Actions:Add(ActionSearchForCrystals(node, "ID_EnergyCell"))
	search.Actions:Add(ActionMoveToTarget(node))
	local idle = FSMTransition(search)
	idle.Conditions:Add(ConditionNot(ConditionTargetExist()))
	idle.Actions:Add(ActionStopMovement(node))
	local close = FSMTransition(harvest)
	close.Conditions:Add(ConditionTargetExist())
	close.Conditions:Add(ConditionTargetInSearchRadius(node, RadiusType.SearchRadius2))
	close.Actions:Add(ActionStopMovement(node))
	close.Actions:Add(ActionBindToCrystal(node, true))
	search.Transitions:Add(die)
	search.Transitions:Add(idle)
	search.Transitions:Add(close)

	harvest.Actions:Add(ActionTurnToTarget(node))
	harvest.Actions:Add(ActionGrabCrystals(node, "Tool"))
	local empty = FSMTransition(search)
	empty.Conditions:Add(ConditionNot(ConditionTargetExist()))
	empty.Actions:Add(ActionBindToCrystal(node, false))
	harvest.Transitions:Add(die)
	harvest.Transitions:Add(empty)

	dead.Actions:Add(ActionDeleteNode(node))

	node.FSM:AddState(search)
end

function Update()
end
