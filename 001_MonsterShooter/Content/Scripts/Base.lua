-- Base: a still box that is removed once destroyed (victory or defeat follows).
local node = this
node:SetupCollisionBox(node.EntitySettings.MaxScale, Vector3.Zero)

function Initialize()
	local alive = FSMState("Alive")
	local dead = FSMState("Dead")

	local die = FSMTransition(dead)
	die.Conditions:Add(ConditionNotAlive(node))
	alive.Transitions:Add(die)

	dead.Actions:Add(ActionDeleteNode(node))

	node.FSM:AddState(alive)
end

function Update()
end
