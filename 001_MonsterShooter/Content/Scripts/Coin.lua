-- Coin (gold, silver, bronze): a click on it (Common.Selected) adds its Health1 to the profile's
-- money; a coin nobody picks up vanishes after a while.
local node = this

-- FSM helpers: a state runs its actions every frame; a transition fires when all of its
-- conditions hold and runs its actions once (transitions are tried in the order added).
local function add(list, items)
    for _, item in ipairs(items) do
        list:Add(item)
    end
end

local function state(name, actions)
    local s = FSMState(name)
    add(s.Actions, actions)
    return s
end

local function transition(to, conditions, actions)
    local t = FSMTransition(to)
    add(t.Conditions, conditions)
    add(t.Actions, actions)
    return t
end

local function go(from, to, conditions, actions)
    from.Transitions:Add(transition(to, conditions, actions))
end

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
