-- Coin: a click adds its Health1 to the profile money; it goes away by itself after 20 s.
local node = this
node:SetupCollisionSphere(0.3, Vector3.Zero)

function Initialize()
	local lying = FSMState("Lying")
	local gone = FSMState("Gone")

	local picked = FSMTransition(gone)
	picked.Conditions:Add(ConditionSelected(node))
	picked.Actions:Add(ActionAddMoney(node))
	picked.Actions:Add(ActionPlaySound(node, "S_Coin", false))
	local timeout = FSMTransition(gone)
	timeout.Conditions:Add(ConditionTimer(20))
	lying.Transitions:Add(picked)
	lying.Transitions:Add(timeout)

	gone.Actions:Add(ActionDeleteNode(node))

	node.FSM:AddState(lying)
end

function Update()
end
