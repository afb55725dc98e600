-- 雀友管理系统的初始数据：代码要读取、自己不会建立的行
SET NAMES utf8;

INSERT INTO sysconfig(`key`, `value`, remark) VALUES
('unlockMode', '0', '解锁模式'), ('playHostLimit', '0', '单个客户上机限制'), ('playNumLimit', '0', '多客户上机限制'),
('autoCalMinute', '-1', '自动计算时间'), ('autoCancelReserve', '-1', '自动取消预约时间'), ('overDays', '0', '适用期限'),
('reportColumnWidth', '80', '报表列宽'), ('reportMarginLeft', '20', '报表左边距'), ('reportWordCount', '12', '报表每列字数'),
('ruleHouseMode', '0', '包厢积分方式'), ('ruleProductMode', '0', '商品积分方式'), ('reserveTipMinute', '-1', '预约提醒时间'),
('autoCheckUpdate', '0', '自动检测更新'), ('exchangCalMode', '0', '换球计算模式'), ('openFailCal', '0', '计算负局'),
('showUpdateStartTime', '0', '显示修改营业时间按钮'), ('checkMoneyRound', '0', '金额取整'), ('beginTimeLimit', '0', '逆时长开台限制'),
('clearStateEnabled', '0', '清台通电'), ('dataBackupEnabled', '0', '自动备份'), ('showWinHost', '0', '显示冠军机标志'),
('shopName', '雀友棋牌', '店铺名称'), ('shopPhone', '', '店铺联系电话'), ('shopAddress', '', '店铺地址'),
('shopManager', '', '店长'), ('shopManagerMobile', '', '店长手机'), ('shopAddressCode', '', '店铺区域'),
('leFendanorServer', '', '乐台球服务器'), ('leFendanorEnabled', '0', '短信服务'), ('remUser', '', '保存的用户名'),
('shopNum', '0001', '店铺编号'), ('isRegister', '0', '注册还是升级'),
('apiHost', 'http://127.0.0.1:8090/', 'Api服务器地址'), ('mobileHost', 'http://127.0.0.1:8090/', '手机查看服务器'),
('memberSyncServer', 'http://127.0.0.1:8090/', '会员共享服务器'),
('mobileViewEnabled', '0', '手机查看'), ('memberSyncEnabled', '0', '会员共享'),
('reportPrinter', '', '报表打印机'), ('autoPrintTime', '', '自动打印报表时间'), ('autoPrintReport', '', '自动打印的报表'),
('printReturnOrder', '1', '打印退单'), ('printSplit', '0', '厨房分单打印'), ('printYaJin', '1', '打印押金单'),
('ruleScoreEnabled', '0', '积分规则'), ('ruleConsumeMoney', '1', '消费多少金额得一分'), ('ruleExchangeMoney', '1', '一分换多少金额'),
('ruleHouseEnabled', '0', '包厢积分'), ('ruleProductEnabled', '0', '商品积分'),
('eMenuEnabled', '1', '电子菜单'), ('eMenuPort', '8080', '电子菜单端口'),
('OpenAntiCheck', '0', '防作弊'), ('isCanBuyOnClear', '0', '沽清后仍可点'), ('isPublishHouseName', '0', '发布包厢名称'),
('lockDelayTime', '0', '延时锁时分钟数'), ('cmdOverTime', '8', '终端回复超时'), ('shopStartTime', '08:00', '营业开始时间'),
('dataBackupTime', '12:00', '备份时间'), ('dataBackupDays', '1', '间隔天数'), ('dataBackupNum', '1', '每次备份个数'),
('dataBackupSaveNum', '7', '本地文件保存个数'), ('dataBackupPath', '', '备份路径');

INSERT INTO checksetting(id, isUse, overMinute) VALUES (1, '0', '0');

INSERT INTO specialday(spName, spValue, spType) VALUES ('Normal1', '1,1,1,1,1,0,0', 1), ('Normal2', '0,0,0,0,0,1,1', 1);

INSERT INTO rights(rightId, rightName, isBack) VALUES (1, '开台', 0), (4, '结账', 0), (28, '退菜', 0);

INSERT INTO roles(id, `name`, rights) VALUES (3, '管理员', '1,4,28');

-- 密码 123456 的小写 SHA1
INSERT INTO users(userId, pwd, userName, roleId, rights, state, regTime, houses)
VALUES ('admin', '7c4a8d09ca3762af61e59520943dc26494f8941b', '管理员', 3, '1,4,28', 1, NOW(), '');

INSERT INTO reportsetting(reportName, fields, reportTitle) VALUES
('Revenue', 'checkDate,日期,0,100,0,1,0,0,1|recordCount,单数,1,60,2,1,0,1,1|houseMoney,包厢费,2,80,2,1,0,1,1|productMoney,商品,3,80,2,1,0,1,1|preferen,优惠,4,80,2,1,0,1,1|totalMoneyFact,实收,5,80,2,1,0,1,1|rechMoney,充值,6,80,2,1,0,1,1', '营业报表'),
('RevenueDetail', 'sno,单号,0,120,0,1,0,0,1|houseName,包厢,1,80,0,1,0,0,1|startDate,开始时间,2,140,0,1,0,0,1|endDate,结束时间,3,140,0,1,0,0,1|houseMoney,包厢费,4,80,2,1,0,1,1|productMoney,商品,5,80,2,1,0,1,1|totalMoneyFact,实收,6,80,2,1,0,1,1|userName,收银员,7,80,0,1,0,0,1', '营业明细'),
('Product', 'productId,编号,0,80,0,1,0,0,1|prodName,商品,1,120,0,1,0,0,1|typename,类别,2,80,0,1,0,0,1|inNum,入库,3,60,2,1,0,1,1|saleNum,销量,4,60,2,1,0,1,1|saleTotalPrice,销售额,5,80,2,1,0,1,1', '商品报表'),
('ProductType', 'mdDate,日期,0,100,0,1,0,0,1|typename,类别,1,80,0,1,0,0,1|prodName,商品,2,120,0,1,0,0,1|saleCount,销量,3,60,2,1,0,1,1|saleMoney,销售额,4,80,2,1,0,1,1', '商品类别报表'),
('Member', 'cardNo,卡号,0,80,0,1,0,0,1|name,姓名,1,80,0,1,0,0,1|mobile,手机,2,100,0,1,0,0,1|totalMoney,消费,3,80,2,1,0,1,1|money,余额,4,80,2,1,0,1,1|score,积分,5,60,2,1,0,1,1', '会员消费报表'),
('House', 'houseId,台号,0,60,0,1,0,0,1|houseName,包厢,1,80,0,1,0,0,1|num,次数,2,60,2,1,0,1,1|hours,小时,3,60,2,1,0,1,1|houseMoney,包厢费,4,80,2,1,0,1,1|productMoney,商品,5,80,2,1,0,1,1|totalMoney,合计,6,80,2,1,0,1,1', '包厢报表'),
('HouseTime', 'tm,时段,0,120,0,1,0,0,1|openNum,开台数,1,60,2,1,0,1,1|checkNum,结账数,2,60,2,1,0,1,1|zNum,在用数,3,60,2,1,0,1,1|checkMoney,结账金额,4,80,2,1,0,1,1', '包厢时段报表'),
('MoneyShift', 'time,交班时间,0,140,0,1,0,0,1|fromUserName,交班人,1,80,0,1,0,0,1|toUserName,接班人,2,80,0,1,0,0,1|money,备用金,3,80,2,1,0,1,1|totalMoney,营业额,4,80,2,1,0,1,1', '交班报表'),
('StockRecord', 'time,时间,0,140,0,1,0,0,1|prodName,商品,1,120,0,1,0,0,1|typeName,类别,2,80,0,1,0,0,1|num,数量,3,60,2,1,0,1,1|inPrice,进价,4,60,2,1,0,0,1|stor,库存,5,60,2,1,0,0,1|userName,操作人,6,80,0,1,0,0,1', '入库记录'),
('SaleRecord', 'modifyTime,时间,0,140,0,1,0,0,1|hsno,单号,1,120,0,1,0,0,1|prodName,商品,2,120,0,1,0,0,1|count,数量,3,60,2,1,0,1,1|salePrice,单价,4,60,2,1,0,0,1|miniTotal,金额,5,80,2,1,0,1,1|userName,点单人,6,80,0,1,0,0,1', '销售记录'),
('DepositRecord', 'time,时间,0,140,0,1,0,0,1|sno,单号,1,120,0,1,0,0,1|houseId,台号,2,60,0,1,0,0,1|money,押金,3,80,2,1,0,1,1|userName,收银员,4,80,0,1,0,0,1', '押金记录'),
('BestSell', 'checkDate,日期,0,100,0,1,0,0,1|recordCount,单数,1,60,2,1,0,1,1|productMoney,商品,2,80,2,1,0,1,1|totalMoneyFact,实收,3,80,2,1,0,1,1', '畅销报表');
