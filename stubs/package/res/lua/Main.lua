-- 游戏入口: LuaManager 执行本文件后调用 Main()
function Main()
    print("Main.lua: Main()")
    require "ErrLogPart"
    require "Game"
end
