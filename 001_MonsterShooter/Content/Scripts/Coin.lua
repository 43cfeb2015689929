-- Coin (gold, silver, bronze): a click on it (Common.Selected) adds its Health1 to the profile's
-- money; a coin nobody picks up vanishes after a while.
local node = this

-- The FSM helpers (state, transition, go) stand beside this file.
dofile(debug.getinfo(1, "S").source:match("^@(.*[/\\])") .. "FSMHelpers.lua")

function Initialize()
    local lying = state("Idle", {})
    local taken = state("Dying", { ActionScaleNode(node, Vector3(0.05, 0.05, 0.05), 0.3) })
    local gone = state("Gone", { ActionDeleteNode(node) })

    go(lying, taken, { ConditionSelected(node) }, { ActionAddMoney(node), ActionPlaySound(node, "S_Coin", false) })
    go(lying, taken, { ConditionTimer(20) }, {})
    go(taken, gone, { ConditionTimer(0.3) }, {})

    node.FSM:AddState(lying)
end

function Update()
end
