-- 错误日志: GameLogger 把首次出现的错误和异常交给 OnHandleLog
ErrLogPart = {}

function ErrLogPart.OnHandleLog(msg, stack, logType)
    print("ErrLogPart.OnHandleLog", logType, msg, stack)
end
