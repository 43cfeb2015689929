-- Energy cell: takes up to two engineers at a time (Common.AttachCount / Common.MaxAttach), holds
-- Health1 crystals plus the EnergyCellUpgrade bonus, and shrinks away once mined out.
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
    local start = state("Start", {})
    local full = state("Idle", {})
    local empty = state("Dying", { ActionScaleNode(node, Vector3(0.1, 0.1, 0.1), 1) })
    local gone = state("Gone", { ActionDeleteNode(node) })

    go(start, full, {}, { ActionInitCrystal(node, 2) })
    go(full, empty, { ConditionNotAlive(node) }, {})
    go(empty, gone, { ConditionTimer(1) }, {})

    node.FSM:AddState(start)
end

function Update()
end
