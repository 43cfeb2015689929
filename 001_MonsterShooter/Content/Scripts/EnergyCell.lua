-- Energy cell: takes up to two engineers at a time (Common.AttachCount / Common.MaxAttach), holds
-- Health1 crystals plus the EnergyCellUpgrade bonus, and shrinks away once mined out.
local node = this

-- The FSM helpers (state, transition, go) stand beside this file.
dofile(debug.getinfo(1, "S").source:match("^@(.*[/\\])") .. "FSMHelpers.lua")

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
