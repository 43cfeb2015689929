-- Marine (flamethrower, rifle, laser, sniper rifle): runs at the closest enemy in SearchRadius1
-- (with none in reach, at the enemy base), stops once it is inside SearchRadius2 and shoots while
-- keeping apart from his comrades. The character controller turns torso and legs and plays the
-- clips; grenades are thrown by the player from the icon above him. A dead marine drops his gun.
local node = this

-- The FSM helpers (state, transition, go) stand beside this file.
dofile(debug.getinfo(1, "S").source:match("^@(.*[/\\])") .. "FSMHelpers.lua")

function Initialize()
    node:SetupCollisionSphere(0.6, Vector3(0, 0, 0))
    local gun = node:FindLink("Main")
    if gun ~= nil then
        gun:SetupCollisionBox(Vector3(0.2, 0.2, 1), Vector3(0, 0, 0))
    end

    local advance = state("Move", {
        ActionCharacterSearchForTarget(node, RadiusType.SearchRadius1),
        ActionCharacterMoveToTarget(node, true),
        ActionCheckWalkSound(node, "RunForward") })
    local shoot = state("Fight", {
        ActionCharacterSearchForTarget(node, RadiusType.SearchRadius1),
        ActionCharacterStop(node),
        ActionCharacterFireToTarget(node, 1.2) })
    local dying = state("Dying", { ActionDeathPush(node) })
    local gone = state("Gone", { ActionDeleteNode(node) })

    local die = { ActionCharacterStop(node, true), ActionStopMovement(node), ActionDropWeapon(node, "Main") }
    go(advance, dying, { ConditionNotAlive(node) }, die)
    go(advance, shoot, { ConditionTargetInSearchRadius(node, RadiusType.SearchRadius2) }, { ActionCharacterStop(node, true) })
    go(shoot, dying, { ConditionNotAlive(node) }, die)
    go(shoot, advance, { ConditionNot(ConditionTargetInSearchRadius(node, RadiusType.SearchRadius2, 2)) }, {})
    go(dying, gone, { ConditionTimer(2) }, { ActionRemoveWeapons(node) })

    node.FSM:AddState(advance)
end

function Update()
end
