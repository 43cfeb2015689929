-- Turret: shows the guns its TurretUpgrade level allows (one gun, two guns, cannon, rocket pod),
-- turns to the closest enemy in SearchRadius1, aims its "Spine" bone and fires the shown guns;
-- idle, it centres the bone again. Destroyed, its rocket pod is lost and the guns fall off.
local node = this

-- The FSM helpers (state, transition, go) stand beside this file.
dofile(debug.getinfo(1, "S").source:match("^@(.*[/\\])") .. "FSMHelpers.lua")

function Initialize()
    node:SetupCollisionSphere(1, Vector3(0, 0, 0))
    for _, name in ipairs({ "Gun1", "Gun2L", "Gun2R", "Gun3", "Gun4" }) do
        local gun = node:FindLink(name)
        if gun ~= nil then
            gun:SetupCollisionBox(Vector3(0.3, 0.3, 1), Vector3(0, 0, 0))
        end
    end

    local guns = ActionHumanTurretCheckWeapons(node, "Gun1", "Gun2L", "Gun2R", "Gun3", "Gun4")
    local idle = state("Idle", { guns, ActionSearchForTarget(node), ActionCenterBone(node, "Spine", Vector3(0, 0, 1)) })
    local fire = state("Fight", {
        guns,
        ActionSearchForTarget(node),
        ActionTurnToTarget(node),
        ActionAimBone(node, "Spine", AimAxis.Y, "Gun1"),
        ActionHumanTurretFire(node, 1.5) })
    local dying = state("Dying", {})
    local gone = state("Gone", { ActionDeleteNode(node) })

    local die = { ActionRemoveWeapon(node, "Gun4"), ActionDropWeapons(node), ActionPlaySound(node, "S_SmallExplosion", false) }
    go(idle, dying, { ConditionNotAlive(node) }, die)
    go(fire, dying, { ConditionNotAlive(node) }, die)
    go(idle, fire, { ConditionTargetExist() }, {})
    go(fire, idle, { ConditionNot(ConditionTargetExist()) }, {})
    go(dying, gone, { ConditionTimer(2) }, {})

    node.FSM:AddState(idle)
end

function Update()
end
