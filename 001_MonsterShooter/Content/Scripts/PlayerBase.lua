-- Player base: starts at full health and falls when its health is gone; its removal loses the
-- level.
local node = this

-- The FSM helpers (state, transition, go) stand beside this file.
dofile(debug.getinfo(1, "S").source:match("^@(.*[/\\])") .. "FSMHelpers.lua")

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
