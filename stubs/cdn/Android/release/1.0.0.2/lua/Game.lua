-- 游戏主表: OnInitOK 时把自己交给 Main.Instance:GameInitOK, 之后收到按键/暂停/手势回调
Game = { Version = "1.0.0.2 (hot update)" }

function Game.OnInitOK(splashOnce, restart)
    print("Game.OnInitOK", Game.Version, splashOnce, restart)
    local main = LuaFramework.Main.Instance
    main:GameInitOK(Game)
    print("Game: GameInitOK done, NoticeName = " .. main.m_GameManager:GetServerConfig("NoticeName"))
end

function Game.OnPressBack() print("Game.OnPressBack") end
function Game.OnApplicationPause(paused) print("Game.OnApplicationPause", paused) end
function Game.OnDragStart(gesture) print("Game.OnDragStart", gesture) end
function Game.OnDragUpdate(gesture) print("Game.OnDragUpdate", gesture) end
function Game.OnDragEnd(gesture) print("Game.OnDragEnd", gesture) end
function Game.OnFingerDown(e) print("Game.OnFingerDown", e) end
function Game.OnFingerUp(e) print("Game.OnFingerUp", e) end
function Game.OnTriggerEnter(a, b) print("Game.OnTriggerEnter", a, b) end
function Game.SetStringByCH(target, id) print("Game.SetStringByCH", target, id, LuaFramework.Main.Instance:GetLanguageString(id)) end
function Game.SetStringByCX(target, id) print("Game.SetStringByCX", target, id, LuaFramework.Main.Instance:GetLanguageString(id)) end
