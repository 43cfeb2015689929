-- Player base: starts at full health and falls when its health is gone; its removal loses the
-- level.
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
    -- The body sits at the node minus the box corner, so a half-extents offset centres the box.
    node:SetupCollisionBox(Vector3(6, 5, 6), Vector3(3, 2.5, 3))

    local start = state("Start", {})
    local alive = state("Idle", {})
    local dying = state("Dying", {})
    local gone = state("Gone", { ActionDeleteNode(node) })

    go(start, alive, {}, { ActionSetHealth(node, HealthType.Health1) })
    go(alive, dying, { ConditionNotAlive(node) }, { ActionPlaySound(node, "S_BigExplosion", false) })
    go(dying, gone, { ConditionTimer(1) }, {})

    node.FSM:AddState(start)
end

function Update()
end
